/*
 * Wraps an HTML select element target so automation code can read the chosen option, walk the
 * options and choose an option by index, value or text. Every member reaches the element through
 * SelectElement, a soft cast of the attached Element, and most of them call VerifyElement before
 * touching it. Selection takes one of two paths. When the adapter has HTML events enabled, the
 * configured event lists are built and the call goes to the virtual target's WithEvents methods;
 * otherwise the target's plain SelectOptionBy method runs. SelectedIndexChanged is forwarded from
 * the target's own event: it is hooked when handlers are stored and unhooked in reverse order when
 * events are unregistered.
 */
using System;
using RaltaRix.ComponentModel;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.Windows;
using Torrovio.RaltaRix.Applications;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;


namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// Summary for a select control.
    /// A select is a control top allow selection of one or more options.  This class is implemented as
    /// an <see cref="HtmlEventWebControl"/> so as to allow the use of html events, in addition to 
    /// the standard events that are associated with .Net Windows Forms ComboBoxes.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(Select), "DropDownList.bmp")]
    [ToolboxItem(false)]
    public class Select : HtmlEventWebControl
    {
        /// <summary>
        /// Indicates that the index of the selected item has changed.  Has the same behavior as the .Net ComboBox control
        /// </summary>
        [EventName("SelectedIndexChanged")]
        protected static readonly object SelectedIndexChangedEvent = new object();
        private const string SELECTED_OPTION_CHANGE = "SelectedOptionChange";
        private const string CLASS_NAME = "Select";

        /// <summary>
        /// Built on the first read of Options and then returned on every later read for the life of
        /// this control.
        /// </summary>
        private OptionCollection mOptions; 
               
        #region Protected Overrides
        /// <summary>
        /// Gets the type of the allowed target given the mode that is defined on the parent class.
        /// </summary>
        /// <returns>The type of the allowed target</returns>
        protected override Type GetAllowedTargetType()
        {
            // Declares the select element interface as the only target type this control accepts;
            // SelectElement casts Element to the same interface.
            return typeof(IHtmlSelectElementTarget);
        }
        #endregion
        #region Public Specific Properties
        /// <summary>
        /// Gets the HTML target for this target.  If the target of this type is not set, throws a TargetNotSetException.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IHtmlSelectElementTarget SelectElement
        {
            get
            {
                // A soft cast: it yields null rather than throwing when nothing suitable is
                // attached, which is why the public members call VerifyElement before reading it.
                return this.Element as IHtmlSelectElementTarget;
            }
        }

        /// <summary>
        /// Gets the html element name
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public string HtmlName
        {
            get
            {
                VerifyElement();
                return SelectElement.Name;
            }
            set
            {
                VerifyElement();
                SelectElement.Name = value;
            }
        }

        /// <summary>
        /// Gets the value of the selected item.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public string SelectedValue
        {
            get
            {
                VerifyElement();
                // When no option is selected this returns null rather than dereferencing a null
                // option; SelectedText does the same.
                if (SelectElement.SelectedOption == null)
                    return null;
                return SelectElement.SelectedOption.Value;
            }
        }

        /// <summary>
        /// Gets the text of the selected item.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public string SelectedText
        {
            get
            {
                VerifyElement();
                if (SelectElement.SelectedOption == null)
                    return null;
                return SelectElement.SelectedOption.Text;
            }
        }

        /// <summary>
        /// Gets the index of the currently selected item
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public int SelectedIndex
        {
            get
            {
                VerifyElement();
                // Passed through from the target unchanged, so what it holds when nothing is
                // selected is decided by the target.
                return SelectElement.SelectedIndex;
            }
        }

        /// <summary>
        /// Gets the collection of options for this select.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public OptionCollection Options
        {
            get
            {
                VerifyElement();
                // The collection is created once, on first access, and is bound to this control;
                // later calls return the same instance.
                if (mOptions == null)
                    mOptions = new OptionCollection(this);
                return mOptions;
            }
        }
        #endregion

        #region Attaching to the modeless UI
        /// <summary>
        /// Gets the parent form element for this select 
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IHtmlFormElementTarget FormElement
        {
            get
            {
                IHtmlFormElementTarget ret = null;
                // Returns null when no select target is attached, and does so without calling
                // VerifyElement. When a target is attached it must also implement
                // IHtmlFormElementItem, or the explicit cast throws InvalidCastException.
                if (this.SelectElement != null)
                    ret = ((IHtmlFormElementItem)this.SelectElement).FormElement;
                return ret;
            }
        }
        #endregion

        #region Event related methods        
        /// <summary>
        /// Registers for select events
        /// </summary>
        protected override void RegisterEvents()
        {
            // Base events are registered before the select-specific hook, and UnregisterEvents
            // undoes the two in reverse order.
            base.RegisterEvents();
            // The target event is hooked only when a handler is stored under
            // SelectedIndexChangedEvent, so an event with no subscribers adds no subscription on
            // the target.
            if (this.Events[SelectedIndexChangedEvent] != null)
            {
                // Without a target the hook cannot be made; the error is traced and registration
                // carries on without it.
                if (this.SelectElement != null)
                    this.SelectElement.SelectedIndexChanged += this.OnSelectedIndexChanged;
                else
                    Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, "Select.RegisterEvents: Control is not attached to a target.  Unable to register events");
            }
        }

        /// <summary>
        /// Unregisters for select events
        /// </summary>
        protected override void UnregisterEvents()
        {
            if (this.Events[SelectedIndexChangedEvent] != null)
            {
                if (this.SelectElement != null)
                    this.SelectElement.SelectedIndexChanged -= this.OnSelectedIndexChanged;
                else
                    Diagnostic.TraceError(TraceCategory.WEB, this.Adapter, this, "Select.UnregisterEvents: Control is not attached to a target.  Unable to unregister events");
            }
            // Runs last, so base cleanup happens only after this control's own hook has been
            // removed.
            base.UnregisterEvents();
        }

        /// <summary>
        /// Called when the selected index has changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected virtual void OnSelectedIndexChanged (object sender, EventArgs args)
        {
            // Subscribers get a fresh CancelEventArgs with Cancel set to false; this method does
            // not read Cancel after FireEvent returns.
            var cea = new CancelEventArgs(false);
            this.FireEvent(SelectedIndexChangedEvent, cea);
        }

        
        #endregion
        #region "Selection methods"

        /// <summary>
        /// Selects the option with the given index.
        /// </summary>
        /// <param name="index">The index of the  option to select.</param>
        /// <returns>True if the item was successfully selected, false otherwise.</returns>
        [SupportsHTMLEvents]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public bool SelectItemByIndex(int index)
        {
            VerifyElement();
            // The cast assumes the adapter implements IWindowsAdapter. When HTML events are on,
            // the selection goes through the virtual target together with the configured event
            // lists.
            if(((IWindowsAdapter)Adapter).HTMLEventsEnabled)
            {
                string htmlEvents, htmlChangeEvents;
                // The method name is passed along with the two out strings, which GetHtmlEvents
                // fills with the event and change-event definitions.
                GetHtmlEvents(out htmlEvents, out htmlChangeEvents, "Select.SelectItemByIndex()");
                HtmlEvent2List events, changeEvents;
                events = HtmlEvent2List.CreateFromString(htmlEvents);
                changeEvents = HtmlEvent2List.CreateFromString(htmlChangeEvents);
                // Both lists are checked here, before the virtual target receives them.
                NullCheckHtmlEventLists(events, changeEvents);
                ((VirtualHtmlSelectElementTarget)Element).SelectItemByIndexWithEvents(index, events, changeEvents);
                // On this path the method always returns true, whatever the virtual target did;
                // only the plain path below returns the target's own result.
                return true;
            }
            // Plain path: the target's own selection result is returned as is.
            return SelectElement.SelectOptionByIndex(index);
        }

        /// <summary>
        /// Selects the option with the given value.
        /// </summary>
        /// <param name="value">The value of the option to select.</param>
        /// <returns>True if the item was successfully selected, false otherwise.</returns>
        [SupportsHTMLEvents]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public bool SelectItemByValue(string value)
        {
            VerifyElement();
            // Uses the same two paths as SelectItemByIndex, matching on the option value instead
            // of the position.
            if (((IWindowsAdapter)Adapter).HTMLEventsEnabled)
            {
                string htmlEvents, htmlChangeEvents;
                GetHtmlEvents(out htmlEvents, out htmlChangeEvents, "Select.SelectItemByValue()");
                HtmlEvent2List events, changeEvents;
                events = HtmlEvent2List.CreateFromString(htmlEvents);
                changeEvents = HtmlEvent2List.CreateFromString(htmlChangeEvents);
                NullCheckHtmlEventLists(events, changeEvents);
                ((VirtualHtmlSelectElementTarget)Element).SelectItemByValueWithEvents(value, events, changeEvents);
                return true;
            }
            return SelectElement.SelectOptionByValue(value);
        }

        /// <summary>
        /// Selects the option with the given text.
        /// </summary>
        /// <param name="text">The text of the option to select.</param>
        /// <returns>True if the item was successfully selected, false otherwise.</returns>
        [SupportsHTMLEvents]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public bool SelectItemByText(string text)
        {
            VerifyElement();
            // Uses the same two paths as SelectItemByIndex, matching on the option text.
            if (((IWindowsAdapter)Adapter).HTMLEventsEnabled)
            {
                string htmlEvents, htmlChangeEvents;
                GetHtmlEvents(out htmlEvents, out htmlChangeEvents, "Select.SelectItemByText()");
                HtmlEvent2List events, changeEvents;
                events = HtmlEvent2List.CreateFromString(htmlEvents);
                changeEvents = HtmlEvent2List.CreateFromString(htmlChangeEvents);
                NullCheckHtmlEventLists(events, changeEvents);
                ((VirtualHtmlSelectElementTarget)Element).SelectItemByTextWithEvents(text, events, changeEvents);
                return true;
            }
            return SelectElement.SelectOptionByText(text);
        }
        #endregion
        #region Events
        /// <summary>
        /// Indicates that the index of the selected item has changed.  Has the same behavior as the .Net ComboBox control
        /// </summary>
        [ExpeditorPropertyDefinition("SelectedIndex", ValueSource.Property, "SelectedText", ValueSetTechnique.Method, "SelectItemByText")]
        [Synchronicity(Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Default)]
        public event CancelEventHandler SelectedIndexChanged
        {
            add
            {
                // The callback hooks the target's SelectedIndexChanged to OnSelectedIndexChanged;
                // AddEventHandler decides when, and whether, to run it.
                AddEventHandler(SelectedIndexChangedEvent, value, delegate()
                                                                      {
                                                                          SelectElement.SelectedIndexChanged +=
                                                                              OnSelectedIndexChanged;
                                                                      });
            }
            remove
            {
                // Mirrors add: the callback unhooks the same handler from the target.
                RemoveEventHandler(SelectedIndexChangedEvent, value, delegate()
                                                                         {
                                                                             SelectElement.SelectedIndexChanged -=
                                                                                 OnSelectedIndexChanged;
                                                                         });
            }
        }
        #endregion
        #region "Importing and Exporting"

        /// <inheritdoc/>
        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);
        }
        #endregion
        #region Public General Methods
        /// <summary>
        /// Sets the value associated with the control.  Attempts to select the option
        /// with text of the given value.
        /// </summary>
        /// <param name="value">The value</param>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override void SetValue(object value)
        {
            VerifyElement();
            // The value is converted to a string and compared with each option's Text in
            // collection order. The first exact, case-sensitive match is selected by its index and
            // the loop stops. For example, with options "Red", "Green", "Red" and the value "Red",
            // index 0 is selected. If no option matches, nothing changes and no error is raised.
            string str = ConvertHelper.SafeConvert<string>(value);
            foreach (Option opt in Options)
            {
                if (str == opt.Text)
                {
                    ((VirtualHtmlSelectElementTarget)Element).SelectedIndex = opt.Index;
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the current value associated with the control.  For a Select, this is the selected option text.
        /// </summary>
        /// <returns></returns>
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override object GetValue()
        {
            // Matches SetValue, which compares against option text, so passing this result back to
            // SetValue selects the first option with that text.
            return this.SelectedText;
        }

        #endregion
    }
}
