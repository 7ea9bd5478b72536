/*
 * Exposes one remote HTML input element as a target whose properties read and write that element
 * through a native interface. Initialize picks the native element out of the supplied controls
 * before the base initializes, and every later property call passes it the inherited mObjectId by
 * reference. NativeInputElement is the single gate to the native element: it throws once the
 * target is disposed. Dispose releases the element before the base tears down. The text helpers at
 * the end are built on Value, so they cost one or two native round trips each.
 */
using System;
using RaltaRix.Adapters.Virtual;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utility;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.TextBox), "TextBox.bmp")]
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlInputElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxItem(false)]
	public class VirtualHtmlInputElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlInputElementTarget, IHtmlFormElementItem
	{
		/// <summary>
		/// Identity keys for AddEventHandler and RemoveEventHandler; each is a distinct object, so
		/// handlers for different events never share a slot.
		/// </summary>
		protected static readonly object ValueChangingEvent = new object();
		protected static readonly object ValueChangedEvent = new object();

		/// <summary>
		/// Set by Initialize and read through NativeInputElement; stays null until Initialize finds
		/// a match.
		/// </summary>
		private IVirtualHtmlInputElement mInputElement = null;

		#region IInitializable Members

		/// <summary>
		/// Takes the first IVirtualHtmlInputElement in array order and ignores any later ones; for
		/// example, [other, inputA, inputB] selects inputA.
		/// </summary>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			//get the input element
			foreach(object control in virtualControls)
			{
				if(control is IVirtualHtmlInputElement)
				{
					mInputElement = (IVirtualHtmlInputElement)control;
					break;
				}
			}

			// With no match the exception is thrown before base.Initialize runs, so the base never
			// sees a target without a native element.
			if(mInputElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlInputElement not found in virtualControls list");

			// The base runs last, after mInputElement is known to be set.
			base.Initialize(uri, virtualControls, container);
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// The release sits in a try so a failing native call is only reported via
		/// PublishInnerMostExceptionMessage with Uri, and base.Dispose still runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Reads the field directly rather than NativeInputElement, which throws once
				// IsDisposed is set.
				if(mInputElement != null)
					mInputElement.Release(ref mObjectId);
			}
			catch(Exception ex)
			{
				HtmlUtilities.PublishInnerMostExceptionMessage(ex, Uri);
			}

			base.Dispose(disposing);
		}

		#endregion

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLInputElement";}
		}

		#endregion

		#region IVirtualHtmlInputElement Interface Members
		#region Properties

		public ImageAlignment Alignment
		{
			get
			{
				// The native side returns the alignment as text; ParseEnum gets the enum type,
				// Left and that text to build the enum value.
				string value = NativeInputElement.GetAlignment(ref mObjectId);
				return (ImageAlignment)HtmlUtilities.ParseEnum(typeof(ImageAlignment), ImageAlignment.Left, value, this);
			}
			set
			{
				// Writes the enum member's name, the same form the getter parses back.
				NativeInputElement.SetAlignment(ref mObjectId, value.ToString());
			}
		}

		public string AlternateText
		{
			get
			{
				return NativeInputElement.GetAlternateText(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetAlternateText(ref mObjectId, value);
			}
		}

		public bool Checked
		{
			get
			{
				return NativeInputElement.GetChecked(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetChecked(ref mObjectId, value);
			}
		}

		public bool DefaultChecked
		{
			get
			{
				return NativeInputElement.GetDefaultChecked(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetDefaultChecked(ref mObjectId, value);
			}
		}

		public string DefaultValue
		{
			get
			{
				return NativeInputElement.GetDefaultValue(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetDefaultValue(ref mObjectId, value);
			}
		}

		public int HorizontalSpace
		{
			get
			{
				return NativeInputElement.GetHorizontalSpace(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetHorizontalSpace(ref mObjectId, value);
			}
		}

		public int MaxLength
		{
			get
			{
				return NativeInputElement.GetMaxLength(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetMaxLength(ref mObjectId, value);
			}
		}

		public bool ReadOnly
		{
			get
			{
				return NativeInputElement.GetReadOnly(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetReadOnly(ref mObjectId, value);
			}
		}

		public int InputSize
		{
			get
			{
				return NativeInputElement.GetInputSize(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetInputSize(ref mObjectId, value);
			}
		}

		public InputType InputType
		{
			get
			{
				string value = NativeInputElement.GetInputType(ref mObjectId);
				// Read-only here; the native string is parsed the same way as Alignment, with Text
				// passed alongside it.
				return (InputType)HtmlUtilities.ParseEnum(typeof(InputType), InputType.Text, value, this);
			}
		}

		public override string Value
		{
			get
			{
				return NativeInputElement.GetValue(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetValue(ref mObjectId, value);
			}
		}

		public int VerticalSpace
		{
			get
			{
				return NativeInputElement.GetVerticalSpace(ref mObjectId);
			}
			set
			{
				NativeInputElement.SetVerticalSpace(ref mObjectId, value);
			}
		}

		#endregion
		#endregion

		#region IVirtualHtmlElement Interface Members

		#region Properties

		/// <summary>
		/// Maps Name onto the element's HTML name through GetHtmlName and SetHtmlName.
		/// </summary>
		[Browsable(true), ReadOnly(false), Description("Gets or sets the name that was assigned to this element by its developer.")]
		public override string Name
		{
			get{return NativeInputElement.GetHtmlName(ref mObjectId);}
			set{NativeInputElement.SetHtmlName(ref mObjectId, value);}
		}

		public Uri Source
		{
			get
			{
				Uri uri = null;
				string value = NativeInputElement.GetSource(ref mObjectId);
				if(value != null)
					uri = new Uri(new Uri(Document.Url), value);

				return uri;
			}
			set
			{
				// A null Uri is passed on as null rather than as an empty string.
				NativeInputElement.SetSource(ref mObjectId, value != null ? value.ToString() : null);
			}
		}

		[Browsable(true), ReadOnly(false), Description("Gets or sets the text associated with the element.")]
		public override string Text
		{
			get
			{
				// Text is an alias of Value, so both read and write the same native value.
				return Value;
			}
			set
			{
				Value = value;
			}
		}

		#endregion
		#endregion

		#region IHtmlFormElementItem Members

		[Browsable(false), Description("The form this control is part of.")]
		public RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlFormElementTarget FormElement
		{
			// Resolved on each access by the base's GetFormElement; nothing is cached here.
			get{return GetFormElement();}
		}

		public string UseMap
		{
			get{return NativeInputElement.GetUseMap(ref mObjectId);}
		}

		#endregion

		#region Properties

		[Browsable(false)]
		public IVirtualHtmlInputElement NativeInputElement
		{
			get
			{
				// Every native-backed member goes through this check, so all of them throw
				// ObjectDisposedException after disposal.
				if(this.IsDisposed)
					throw new ObjectDisposedException(this.GetType().Name);

				return mInputElement;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs when the value of the <see cref="ITargetExtender.Value"/> property is being changed. 
		/// </summary>
		public virtual event EventHandler ValueChanging
		{
			add{this.AddEventHandler(ValueChangingEvent, value);}
			remove{this.RemoveEventHandler(ValueChangingEvent, value);}
		}

		/// <summary>
		/// Occurs when the value of the <see cref="ITargetExtender.Value"/> property changed. 
		/// </summary>
		public virtual event EventHandler ValueChanged
		{
			add{this.AddEventHandler(ValueChangedEvent, value);}
			remove{this.RemoveEventHandler(ValueChangedEvent, value);}
		}

		/// <summary>
		/// Occurs when the text of the input changes as it is typed.
		/// </summary>
		public virtual event EventHandler TextChanged2
		{
			add{this.AddEventHandler(TextChanged2Event, value);}
			remove{this.RemoveEventHandler(TextChanged2Event, value);}
		}

		/// <summary>
		/// Declared after the event that uses it; as a static field it is initialized before any
		/// instance can add a handler.
		/// </summary>
		protected static readonly object TextChanged2Event = new object();

		#endregion

		#region Text members

		/// <summary>Whether the input is a password field, as its type says.</summary>
		[Browsable(false)]
		public virtual bool IsPassword
		{
			// Derived from InputType on each read, so it costs one native call; the setter always
			// throws.
			get{return InputType == InputType.Password;}
			set{throw new NotSupportedException("The type of an HTML input decides whether it is a password field.");}
		}

		/// <summary>The character a password field shows; an HTML input has no other to set.</summary>
		[Browsable(false)]
		public virtual char PasswordChar
		{
			// '*' for a password input, a space otherwise.
			get{return IsPassword ? '*' : ' ';}
			set{throw new NotSupportedException("An HTML input's password character cannot be changed.");}
		}

		public int TextLength
		{
			get
			{
				string text = Value;
				// A null Value counts as length 0.
				return text != null ? text.Length : 0;
			}
		}

		public void AppendText(string text)
		{
			// Reads then writes Value, two native calls; a null Value concatenates as empty, so
			// "ab" plus "c" gives "abc" and null plus "c" gives "c".
			Value = Value + text;
		}

		public void Clear()
		{
			Value = "";
		}

		#endregion
	}
}
