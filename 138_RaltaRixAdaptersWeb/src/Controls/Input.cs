using System;
using System.ComponentModel;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Collections;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents an abstraction of  all HTML <b>INPUT</b> elements.
	/// </summary>
	/// <remarks>
	/// <para>To map to an underlying <see cref="HtmlFormElement">form element</see>,
	/// assign the object's <see cref="IFormControl.HtmlName"/> property to the <i>name</i> attribute of the underlying form element.</para></remarks>
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class Input : WebControl, IFormControl
	{
    
		#region " Constructors "

		/// <summary>
		/// Constructs a new <see cref="Input"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public Input(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="Input"/> instance.
		/// </summary>
		public Input()
		{
		}
		#endregion

		#region " Event declarations "

		[ExpeditorPropertyDefinition("ValueChange")]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public event EventHandler ValueChanged
		{
			// Besides storing the handler, each accessor passes a delegate that hooks or unhooks
			// the element's ValueChanged to OnValueChanged. Add and remove must stay symmetric, as
			// with ValueChanging below.
			add { this.AddEventHandler(Input.ValueChangedEvent, value, delegate { InputElement.ValueChanged += new EventHandler(this.OnValueChanged); }); }
			remove { this.RemoveEventHandler(Input.ValueChangedEvent, value, delegate { InputElement.ValueChanged -= new EventHandler(this.OnValueChanged); }); }
		}

		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public event EventHandler ValueChanging
		{
			add { this.AddEventHandler(Input.ValueChangingEvent, value, delegate { InputElement.ValueChanging += new EventHandler(this.OnValueChanging); }); }
			remove { this.RemoveEventHandler(Input.ValueChangingEvent, value, delegate { InputElement.ValueChanging -= new EventHandler(this.OnValueChanging); }); }
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets the element cast to its native type.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property may return a <b>null</b> value if the user's parsing rule's
		/// allowed target type is a more specific type than the one returned.
		/// </para>
		/// </remarks>
		/// <seealso cref="WebControl.GetAllowedTargetType"/>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Never)]
		protected HtmlInputElement InputElement
		{
			get
			{
				// Null when Element is not an HtmlInputElement; subclasses call VerifyElement
				// before using it.
				return Element as HtmlInputElement;
			}
		}

		/// <summary>
		/// Gets or sets the NAME attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Name">HtmlInputElement.Name</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string HtmlName
		{
			get
			{
				this.VerifyElement();
				return this.InputElement.Name;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Name = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="HtmlFormElement">form element</see> which this web control encapsulates.
		/// </summary>
		/// <remarks>
		/// <para>This property may be null.</para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Never)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public HtmlFormElement FormElement
		{
			get 
			{
				// Unlike the other properties, this does not call VerifyElement. It returns null
				// both when the element is not an input and when the input belongs to no form.
				HtmlFormElement form = null;
				if ( this.InputElement != null )
					form = this.InputElement.FormElement;
				return form;
			}
		}

		#endregion

		#region " Base class overrides "
		/// <summary>
		/// Gets the type of the underlying COM element which may be encapsulated
		/// by the surrogate control.
		/// </summary>
		/// <returns>The type of the underlying COM element which is supported.</returns>
		protected override Type GetAllowedTargetType()
		{
			return typeof(HtmlInputElement);
		}

		/// <summary>
		/// Event raised when the <see cref="HtmlInputElement.ValueChanging"/> event is fired.
		/// </summary>
		/// <param name="sender">The HTML INPUT element which raised the event.</param>
		/// <param name="args">Empty arguments.</param>
		protected virtual void OnValueChanging(object sender, EventArgs args)
		{
			// Forwards the element's notification to the handlers stored under ValueChangingEvent.
			// The sender is dropped, and args pass through unchanged.
			this.FireEvent(Input.ValueChangingEvent, args);
		}

		/// <summary>
		/// Event raised when the <see cref="HtmlInputElement.ValueChanged"/> event is fired.
		/// </summary>
		/// <param name="sender">The HTML INPUT element which raised the event.</param>
		/// <param name="args">Empty arguments.</param>
		protected virtual void OnValueChanged(object sender, EventArgs args)
		{
			this.FireEventAsynchronously(Input.ValueChangedEvent, args);
		}

		/// <summary>
		/// <para>Registers this instance's business logic for handling events.</para>
		/// <para>This method is invoked by foundational code and should not be overidden.</para>
		/// </summary>
		protected override void RegisterEvents()
		{
			// Base events register first. Only element events that already have handlers in Events
			// are subscribed, so an input with no listeners attaches nothing to the element.
			base.RegisterEvents();

			EventHandlerList events = this.Events;
			if ( events[Input.ValueChangingEvent] != null)
				InputElement.ValueChanging += new EventHandler(this.OnValueChanging);

			if ( events[Input.ValueChangedEvent] != null)
				InputElement.ValueChanged += new EventHandler(this.OnValueChanged);
		}

		protected override void UnregisterEvents()
		{
			// Mirrors RegisterEvents in reverse: this class's element handlers come off before the
			// base unregisters. A freshly built delegate removes the earlier one because delegates
			// compare by target and method.
			EventHandlerList events = this.Events;
			if ( events[Input.ValueChangingEvent] != null)
				InputElement.ValueChanging -= new EventHandler(this.OnValueChanging);

			if ( events[Input.ValueChangedEvent] != null)
				InputElement.ValueChanged -= new EventHandler(this.OnValueChanged);

			base.UnregisterEvents ();
		}
		#endregion

		#region " Fields - CANNOT BE SERIALIZED "
		/// <summary>
		/// Static object keys identify each event in the EventHandlerList by reference, one key
		/// shared by all instances; EventName supplies the name.
		/// </summary>
		[EventName("ValueChanged")]
		protected static readonly object ValueChangedEvent = new object();
		[EventName("ValueChanging")]
		protected static readonly object ValueChangingEvent = new object();
		#endregion
	}
}
