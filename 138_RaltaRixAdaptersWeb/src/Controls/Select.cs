/*
 * Wraps an HTML select element so automation code can read and change its selection by index,
 * value or text. Every public member first calls VerifyElement and then delegates to
 * SelectElement, which is the wrapped element cast as HtmlSelectElement. The SelectedIndexChanged
 * event is stored in the shared Events list under a static key. The native element event is hooked
 * only while a subscriber exists, and the handler turns a subscriber's cancel decision into
 * cancellation of the browser event. SetValue and GetValue round-trip the selection through option
 * text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using mshtml;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Wraps a regular HTML select element object
	/// </summary>
	[ToolboxBitmap(typeof(Select), "DropDownList.bmp"),
	DesignerCategory("Code"),
	ToolboxItem(false)]
	public class Select: WebControl, IFormControl
	{
		/// <summary>
		/// Built on first access to Options and bound to this control, then reused for the life of
		/// the wrapper.
		/// </summary>
		private OptionCollection mOptions;
		/// <summary>
		/// Event constant used to identify the SelectedIndexChanged event.
		/// </summary>
		[EventName("SelectedIndexChanged")]
		protected static readonly object SelectedIndexChangedEvent = new object();
		public Select(bool isTemporary) : base(isTemporary)
		{
		}
		public Select()
		{
		}

		/// <summary>
		/// This event is thrown after a new option is selected in the 
		/// combobox.
		/// </summary>
		[ExpeditorPropertyDefinition("SelectedIndex", ValueSource.Property, "SelectedText", ValueSetTechnique.Method, "SelectItemByText")]
		[Synchronicity(Synchronicity.Synchronous),
		MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public event CancelEventHandler SelectedIndexChanged
		{
			add
			{
				// The delegate passed here subscribes OnSelectedIndexChanged on the element. The
				// remove accessor passes the matching unsubscribe.
				AddEventHandler(SelectedIndexChangedEvent, value,
					delegate
					{
						Element.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged); 
					}); 
			}
			remove
			{
                RemoveEventHandler(SelectedIndexChangedEvent, value,
                    delegate
                    {
                        // A new delegate over the same instance method still removes the earlier
                        // one, because delegate equality compares target and method.
                        Element.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged); 
                    }); 
			}
		}

		/// <summary>
		/// Returns the type of object required by this control
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			// Only select elements are valid targets. SelectElement relies on this, since it casts
			// with as and yields null for any other element.
			return  (typeof(HtmlSelectElement));
		}

		/// <summary>
		/// Register events to give the object the functionality it requires
		/// </summary>
		protected override void RegisterEvents()
		{
			base.RegisterEvents();
	
			// The native handler is attached only when someone has subscribed, so a wrapper with
			// no listeners never hooks the element.
			if (Events[SelectedIndexChangedEvent] != null)
			{
				Element.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
			}
		}

		/// <summary>
		/// Unregister events to release resources and prevent leaks
		/// </summary>
		protected override void UnregisterEvents()
		{			
			// Mirrors RegisterEvents in reverse order: detach this control's handler first, then
			// let the base class tear down its own.
			if (Events[SelectedIndexChangedEvent] != null)
			{
				Element.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
			}
 
			base.UnregisterEvents();
		}

		/// <summary>
		/// Selects the specified option based on zero based index numbering
		/// </summary>
		/// <param name="index">Index of option to select</param>
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public bool SelectItemByIndex(int index)
		{
			// The bool result comes straight from the element's select call and is not changed
			// here.
			VerifyElement();
			
			return SelectElement.SelectOptionByIndex(index);
		}

		/// <summary>
		/// SelectItemByValue(string value) selects the option by the specified value.
		/// </summary>
		/// <param name="value">Value of option to select</param>
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public bool SelectItemByValue(string value)
		{
			VerifyElement();
			
			return SelectElement.SelectOptionByValue(value);
		}

		/// <summary>
		/// SelectItemByText(string text) selects the option by the specified text.
		/// </summary>
		/// <param name="text">Text of option to select</param>
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public bool SelectItemByText(string text)
		{
			VerifyElement();
			
			return SelectElement.SelectOptionByText(text);
		}

		/// <summary>
		/// Handles the nested events of this object and performs other event handling
		/// before any user event handlers are involved.
		/// </summary>
		protected virtual void OnSelectedIndexChanged(object sender, EventArgs args)
		{
			// A direct cast, so arguments of any other type throw InvalidCastException rather than
			// being ignored.
			HtmlElementEventArgs eventargs = (HtmlElementEventArgs)args;
		
			// Starts uncancelled. Any subscriber can set Cancel to veto the change.
			CancelEventArgs cancelArgs = new CancelEventArgs(false);

			FireEvent(SelectedIndexChangedEvent, cancelArgs);

			// An event that is already cancelled stays cancelled. Otherwise the subscribers'
			// decision is copied to both flags: if a handler sets Cancel to true, the change is
			// cancelled and bubbling stops; if no handler does, both flags are set to false.
			if (!eventargs.Cancel)
			{
				eventargs.CancelBubble = cancelArgs.Cancel; 
				eventargs.Cancel = cancelArgs.Cancel;
			}
		}

		#region Properties
		/// <summary>
		/// Gets the HTMLSelectElement from the target element
		/// </summary>
		[Browsable(false),  
		EditorBrowsable(EditorBrowsableState.Never), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		MemberVisibility(MemberVisibilityLevel.Internal)]
		public HtmlSelectElement SelectElement
		{
			get
			{
				// Null when the wrapped element is not a select element.
				return Element as HtmlSelectElement;
			}
		}
	
		/// <summary>
		/// Gets the Html name of the control
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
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
		/// Gets the Selected Value of the list.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public string SelectedValue
		{
			get
			{
				VerifyElement();

				// When no option is selected, the getter returns null instead of dereferencing a
				// missing option.
				if (SelectElement.SelectedOption == null)
				{
					return null;
				}

				return SelectElement.SelectedOption.Value;
			}
		}
		
		/// <summary>
		/// Gets the text in the selected element
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public string SelectedText
		{
			get
			{
				VerifyElement();
				
				// Same null rule as SelectedValue.
				if (SelectElement.SelectedOption == null)
				{
					return null;
				}

				return SelectElement.SelectedOption.Text;
			}
		}

		/// <summary>
		/// The zero-based index of the selected item.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.StableForDevelopers)]
		public int SelectedIndex
		{
			get
			{
				VerifyElement();
				// Passed through exactly as the element reports it, with no adjustment for an
				// empty selection.
				return SelectElement.SelectedIndex;
			}
		}

		/// <summary>
		/// Gets the options from the select element.
		/// </summary>
		[Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public OptionCollection  Options
		{
			get
			{
				VerifyElement();

				// Lazily created, so a wrapper whose options are never read never builds the
				// collection.
				if (mOptions == null)
				{
					mOptions = new OptionCollection(this);
				}
				return mOptions;
			}
		}

		/// <summary>
		/// Gets the HTMLFormElement from the target element
		/// </summary>
		[Browsable(false),  
		EditorBrowsable(EditorBrowsableState.Never), 
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
		MemberVisibility(MemberVisibilityLevel.Internal)]
		public HtmlFormElement FormElement
		{
			get
			{
				HtmlFormElement formElement = null;
				// Unlike the other members, this does not call VerifyElement. It returns null when
				// there is no select element.
				if(this.SelectElement != null)
				{
					formElement = this.SelectElement.FormElement;
				}
				return formElement;
			}
        }
        #endregion

        public override void OnDeserializationComplete(object sender)
        {
            // Only forwards to the base class and adds no behaviour of its own.
            base.OnDeserializationComplete(sender);
        }
        #region IFormControl members
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1"), MemberVisibility(MemberVisibilityLevel.Internal)]
        public override void SetValue(object value)
        {
            // The value is converted to a string and compared with each option's text in order.
            // The first exact match wins, and if nothing matches the selection is silently left
            // unchanged.
            string text = RaltaRix.ComponentModel.ConvertHelper.SafeConvert<string>(value);
            foreach (Option option in Options)
            {
                if (text == option.Text)
                {
                    ((HtmlSelectElement)Element).SelectedIndex = option.Index;
                    return;
                }
            }
        }
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1"), MemberVisibility(MemberVisibilityLevel.Internal)]
        public override object GetValue()
        {
            // Returns the selected text, which is the same form SetValue matches on, so a value
            // read here can be written back.
            return SelectedText;
        }
        #endregion
    }
}
