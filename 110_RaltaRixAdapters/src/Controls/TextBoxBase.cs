using System;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.ApplicationFramework.AssistedSignOn;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using RaltaRix.ComponentModel;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    /// An adapter control that corresponds to text boxes and exposes the <see cref="TextBoxBaseTarget"/> on which it is based.
    /// </summary>
    [ DesignerCategory("Code"), ToolboxItem(false) ]
    public abstract class TextBoxBase : Control, ICredentialTextBox
    {
        /// <summary>
        /// A boolean that indicates whether to fire the begin edit event.
        /// </summary>
        protected bool fireBeginEdit;

        /// <summary>
        /// A boolean that indicates whether to fire the end edit event.
        /// </summary>
        private bool mFireEndEdit;

        /// <summary>
        /// The value of the focused control.
        /// </summary>
        protected string focusValue = string.Empty;

        /// <summary>
        /// Gets the maximum length of the target control.
        /// </summary>
        /// <value>The maximum length of the target control.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
        public virtual int MaxLength
        {
            get
            {
                // The as-cast yields null rather than throwing when the verified target does not
                // implement ITextBoxBaseTarget.
                var textBoxTarget = VerifyTextBoxBaseTarget();

                return textBoxTarget.MaxLength;
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the text in the target control is read-only.
        /// </summary>
        /// <value>The target control is read-only.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
        public virtual bool ReadOnly
        {
            get
            {
                var textBoxTarget = VerifyTextBoxBaseTarget();

                return textBoxTarget.ReadOnly;
            }
            set
            {
                var textBoxTarget = VerifyTextBoxBaseTarget();

                textBoxTarget.ReadOnly = value;
            }
        }

        /// <summary>
        /// Gets the length of text in the target control.
        /// </summary>
        /// <value>The length of the text in the target control.</value>  
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Advanced) ]
        public virtual int TextLength
        {
            get
            {
                var textBoxTarget = VerifyTextBoxBaseTarget();

                return textBoxTarget.TextLength;
            }
        }

        /// <summary>
        /// Gets the <see cref="ITextBoxBaseTarget"/> on which this adapter is based.
        /// </summary>
        /// <value>The <see cref="ITextBoxBaseTarget"/> on which this adapter is based.</value>
        [ Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), MemberVisibility(MemberVisibilityLevel.Developer) ]
        protected virtual ITextBoxBaseTarget TextBoxBaseTarget => Target as ITextBoxBaseTarget;

        /// <summary>
        /// Appends text to the current content of the target control.
        /// </summary>
        /// <param name="text">The text to be appended to the contents of the target control.</param>
        public virtual void AppendText(string text)
        {
            var textBoxTarget = VerifyTextBoxBaseTarget();

            textBoxTarget.AppendText(text);
        }

        /// <summary>
        /// Clears all text from the target control.
        /// </summary>
        public virtual void Clear()
        {
            var textBoxTarget = VerifyTextBoxBaseTarget();

            textBoxTarget.Clear();
        }

		/// <summary>
		/// Verifies that the target is not null and implements the ITextBoxBaseTarget interface.
		/// </summary>
		/// <returns>The target as an <see cref="ITextBoxBaseTarget"/>.</returns>
		[ MemberVisibility(MemberVisibilityLevel.Developer) ]
		protected virtual ITextBoxBaseTarget VerifyTextBoxBaseTarget()
		{
			return VerifyTarget() as ITextBoxBaseTarget;
		}

        /// <summary>
        /// Gets the type of the allowed interface.
        /// </summary>
        /// <returns><see cref="ITextBoxBaseTarget"/>.</returns>
        protected override Type GetAllowedTargetType()
        {
            return typeof(ITextBoxBaseTarget);
        }

        /// <summary>
        /// Called when the control is created; arms the begin edit event if the target already has focus.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        protected override void OnCreated(EventArgs args)
        {
            base.OnCreated(args);

            // The result is null-checked because the as-cast also yields null when the target is
            // not an IControlTarget.
            var controlTarget = VerifyTarget(false) as IControlTarget;

            // If the target already has focus when the adapter is created, no GotFocus arrives for
            // that focus session, so begin-edit is armed here. focusValue is not captured on this
            // path, so it keeps its earlier value (empty at first), and the EndEdit change flag
            // compares against that.
            if (controlTarget != null && controlTarget.Focused)
                fireBeginEdit = true;
        }
  
        /// <summary>
        /// Registers GotFocus, LostFocus, and TextChanged delegates handlers if Changed,
        /// EndEdit, and BeginEdit has been registered on the matched adapter.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
	
	        // The edit tracking needs GotFocus, TextChanged and LostFocus from the target, so all
	        // three are hooked when BeginEdit or EndEdit has a subscriber.
	        var eventHandlerList = Events;

	        // A target event is hooked here only when the list holds no subscriber of its own for
	        // that event.
	        if (eventHandlerList[BeginEditEvent] != null || eventHandlerList[EndEditEvent] != null)
	        {
		        // Make sure Control's GotFocus event handler is registered.
		        if (eventHandlerList[GotFocusEvent] == null)
			        ControlTarget.GotFocus += OnGotFocus;

		        // Make get notified of textchanged event.
		        if (eventHandlerList[TextChangedEvent] == null)
			        ControlTarget.TextChanged += OnTextChanged;

		        // Make sure Control's LostFocus event handler is registered.
		        if (eventHandlerList[LostFocusEvent] == null)
			        ControlTarget.LostFocus += OnLostFocus;	
	        }
        }

        /// <summary>
        /// Unregisters the Got and LostFocus and TextChanged delegate handlers.
        /// </summary>
        protected override void UnregisterEvents()
        {
	        var eventHandlerList = Events;

	        if (eventHandlerList[BeginEditEvent] != null || eventHandlerList[EndEditEvent] != null)
	        {
		        // Remove delegetes from getting event notification
		        if (eventHandlerList[GotFocusEvent] == null)
                    ControlTarget.GotFocus -= OnGotFocus;

                if (eventHandlerList[TextChangedEvent] == null)
                    ControlTarget.TextChanged -= OnTextChanged;
         		
                if (eventHandlerList[LostFocusEvent] == null)
                    ControlTarget.LostFocus -= OnLostFocus;
	        }
	        // Base unregistration runs after this class removes its hooks, the reverse of
	        // RegisterEvents, where base runs first.
	        base.UnregisterEvents();
        }
    
        /// <summary>
        /// Occurs when the control lost focus after its value was edited.
        /// </summary>
        [ ExpeditorPropertyDefinition("Text", ValueSource.Property, "Text", ValueSetTechnique.Property, "Text"), Synchronicity(Synchronicity.Synchronous), MemberVisibility(MemberVisibilityLevel.Advanced), Category("Property Changed"), Description("Occurs when the value of a control is changed after losing focus.") ]
        public event EventHandler<EndEditEventArgs> EndEdit
        {
            add => AddEventHandler(EndEditEvent, value);
            remove => RemoveEventHandler(EndEditEvent, value);
        }

        /// <summary>
        /// Occurs when TextChanged happens after a control gains focus.
        /// </summary>
        [ ExpeditorPropertyDefinition("Text", ValueSource.Property, "Text", ValueSetTechnique.Property, "Text"), Synchronicity(Synchronicity.Synchronous), MemberVisibility(MemberVisibilityLevel.Advanced), Category("Property Changed"), Description("Occurs when TextChanged happens after a control gains focus.") ]
        public event EventHandler BeginEdit
        {
            add => AddEventHandler(BeginEditEvent, value);
            remove => RemoveEventHandler(BeginEditEvent, value);
        }

        /// <summary>
        /// An event delegate that handles TextChanged events from its matched target.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="args">The event arguments.</param>
        protected override void OnTextChanged(object sender, EventArgs args)
        {
            // BeginEdit is raised once per focus session, on the first text change after focus is
            // gained.
            if (fireBeginEdit)
            {
                // The flags are switched before the event is raised, so a text change made while
                // BeginEdit is handled cannot raise it a second time.
                fireBeginEdit = false;
                // EndEdit is armed only here, so focus sessions without any text change never
                // raise EndEdit.
                mFireEndEdit = true;
                FireEvent(BeginEditEvent, EventArgs.Empty);
            }
            
            // BeginEdit is raised before the base TextChanged handling runs.
            base.OnTextChanged(sender, args);
        }

        /// <summary>
        /// An event delegate that handles LostFocus events from its matched target.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="args">The event arguments.</param>
        protected override void OnLostFocus(object sender, EventArgs args)
        {
            // Base LostFocus handling runs before EndEdit is raised.
            base.OnLostFocus(sender, args);

            if (mFireEndEdit)
            {
                var isFocusValueChanged = false;
                
                // The flag compares only the end state with the snapshot taken on focus. Example:
                // focused on "abc", typed "abcd", then deleted back to "abc": BeginEdit was
                // raised, and EndEdit reports no change.
                if (Text != focusValue)
                    isFocusValueChanged = true;

                var eventArgs = new EndEditEventArgs(isFocusValueChanged);
                FireEvent(EndEditEvent, eventArgs);
            }

            // Both flags are reset on every focus loss, so nothing stays armed into the next focus
            // session.
            fireBeginEdit = false;
            mFireEndEdit = false;
        }
    
        /// <summary>
        /// An event delegate that handles GotFocus events from its matched target.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="args">The event arguments.</param>
        protected override void OnGotFocus(object sender, EventArgs args)
        {
            // The snapshot is taken before begin-edit is armed and before base handling runs, so
            // it holds the text as it was when focus arrived.
            focusValue = Text;
            fireBeginEdit = true;
            base.OnGotFocus(sender, args);
        }

        /// <summary>
        /// Fires the <see cref="EndEdit"/> event.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="args">The event arguments.</param>
        protected void OnEndEdit(object sender, EndEditEventArgs args)
        {
            // This path raises EndEdit asynchronously, whereas OnLostFocus raises it with
            // FireEvent.
            FireEventAsynchronously(EndEditEvent, args);
        }

        /// <summary>
        /// Fires the <see cref="BeginEdit"/> event.
        /// </summary>
        /// <param name="sender">The object that triggered the event.</param>
        /// <param name="args">The event arguments.</param>
        protected void OnBeginEdit(object sender, EventArgs args)
        {
            // This path raises BeginEdit asynchronously, whereas OnTextChanged raises it with
            // FireEvent.
            FireEventAsynchronously(BeginEditEvent, args);
        }

        /// <summary>
        /// Sets the value of the TextBox to the specified object.
        /// </summary>
        /// <param name="value">The object to set the value of the TextBox to.</param>
        [ Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1"), MemberVisibility(MemberVisibilityLevel.Developer) ]
        public override void SetValue(object value)
        {
            Text = ConvertHelper.SafeConvert<string>(value);
        }

        /// <summary>
        /// Returns the value of the TextBox to the specified object.
        /// </summary>
        /// <returns>The object.</returns>
        [ Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1"), MemberVisibility(MemberVisibilityLevel.Developer) ]
        public override object GetValue()
        {
            return Text;
        }

		/// <summary>Represents the End Edit object.</summary>
        protected static readonly object EndEditEvent = new object();

		/// <summary>Represents the Begin Edit object.</summary>
        protected static readonly object BeginEditEvent = new object();
	}
}
