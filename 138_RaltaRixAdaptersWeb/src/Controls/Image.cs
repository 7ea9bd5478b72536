using System;
using System.Drawing;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Collections;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents an HTML form IMAGE <see cref="HtmlImageElement">element</see>.
	/// </summary>
	[ToolboxBitmap(typeof(Image), "Image.bmp")]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class Image : WebControl
	{
		#region " Constructors "
		/// <summary>
		/// Constructs a new <see cref="Image"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public Image(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="Image"/> instance.
		/// </summary>
		public Image()
		{
		}
		#endregion

		#region " Input specific "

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
		new protected HtmlImageElement ImageElement
		{
			// The "as" cast returns null instead of throwing when Element has another type, so
			// every public member below calls VerifyElement before dereferencing this.
			get
			{
				return Element as HtmlImageElement;
			}
		}

		#endregion

		#region " Properties "

		
		/// <summary>
		/// Gets or sets the SRC URL of the image.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.Source">HtmlImageElement.Source</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Source
		{
			// Source passes through the owning document in both directions. On read, StringFromUri
			// turns the stored value into a string. On write, UriFromString turns the new string
			// into the value assigned. ImageButton.Source and Link.Url use the same pairing, so
			// keep both sides changed together.
			get
			{
				this.VerifyElement();
				return this.ImageElement.Document.StringFromUri(this.ImageElement.Source);
			}
			set
			{
				this.VerifyElement();
				// The element never receives the caller's raw string, only what UriFromString
				// makes of it.
				this.ImageElement.Source = this.ImageElement.Document.UriFromString(value);
			}
		}

		/// <summary>
		/// Gets or sets the ALT attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.AlternateText">HtmlImageElement.AlternateText</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string AlternateText
		{
			get
			{
				this.VerifyElement();
				return this.ImageElement.AlternateText;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.AlternateText = value;
			}
		}
 
		/// <summary>
		/// Gets or sets the WIDTH attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.Width">HtmlImageElement.Width</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int Width
		{
			// Width and Height are whole numbers taken straight from MSHTML. No range check or
			// conversion happens here, so the value reaches the element as given.
			get
			{
				this.VerifyElement();
				return this.ImageElement.Width;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.Width = value;
			}
		}

		/// <summary>
		/// Gets or sets the HEIGHT attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.Height">HtmlImageElement.Height</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int Height
		{
			get
			{
				this.VerifyElement();
				return this.ImageElement.Height;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.Height = value;
			}
		}


		/// <summary>
		/// Gets or sets the ALIGN attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.Alignment">HtmlImageElement.Alignment</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public ImageAlignment Alignment
		{
			// Alignment uses the ImageAlignment type shared with ImageButton.Alignment.
			get
			{
				this.VerifyElement();
				return this.ImageElement.Alignment;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.Alignment = value;
			}
		}


		/// <summary>
		/// Gets or sets the NAME attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.Name">HtmlImageElement.Name</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string HtmlName
		{
			// Image derives from WebControl rather than Input, so it declares its own HtmlName and
			// has no FormElement or value events.
			get
			{
				this.VerifyElement();
				return this.ImageElement.Name;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.Name = value;
			}
		}


		/// <summary>
		/// Gets or sets the horizontal padding (in pixels) to the left and right of the image.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.HorizontalSpace">HtmlImageElement.HorizontalSpace</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public int HorizontalSpace
		{
			// HorizontalSpace and VerticalSpace are passed straight through, in pixels per the
			// summaries.
			get
			{
				this.VerifyElement();
				return this.ImageElement.HorizontalSpace;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.HorizontalSpace = value;
			}
		}

		/// <summary>
		/// Gets or sets the vertical padding (in pixels) above and below the image.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlImageElement.VerticalSpace">HtmlImageElement.VerticalSpace</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public int VerticalSpace
		{
			get
			{
				this.VerifyElement();
				return this.ImageElement.VerticalSpace;
			}
			set
			{
				this.VerifyElement();
				this.ImageElement.VerticalSpace = value;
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
			// Restricts wrapping to HtmlImageElement, the type ImageElement casts to. If this
			// returned a broader type, the cast could yield null for an element that was accepted.
			return typeof(HtmlImageElement);
		}
		#endregion
	}
}
