#region Using Directives

using System.Drawing;
using System.ComponentModel;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Collections;
using RaltaRix.Adapters.Web.WebBase.Targets;

#endregion

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents an HTML form IMAGE-BUTTON <see cref="HtmlInputElement">element</see>.
	/// </summary>
	[ToolboxBitmap(typeof(ImageButton), "ImageButton.bmp")]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class ImageButton : Input
	{
		#region " Constructors "
		/// <summary>
		/// Constructs a new <see cref="ImageButton"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public ImageButton(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="ImageButton"/> instance.
		/// </summary>
		public ImageButton()
		{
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
		/// <see cref="HtmlInputElement.Source">HtmlInputElement.Source</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.Source"/> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Source
		{
			// ImageButton derives from Input, so these image attributes are read from
			// HtmlInputElement, not HtmlImageElement. The conversions mirror Image.Source.
			get
			{
				this.VerifyElement();
				// A null InputElement would fail here on Document, and VerifyElement above is what
				// stands before it.
				return this.InputElement.Document.StringFromUri(this.InputElement.Source);
			}
			set
			{
				this.VerifyElement();
				// The element never receives the raw string, only what UriFromString makes of it,
				// matching Image.Source.
				this.InputElement.Source = this.InputElement.Document.UriFromString(value);
			}
		}

		/// <summary>
		/// Gets or sets the ALT attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.AlternateText">HtmlInputElement.AlternateText</see> property.
		/// </para>
		/// This property mimics the <see cref="Image.AlternateText"/> property.
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string AlternateText
		{
			get
			{
				this.VerifyElement();
				return this.InputElement.AlternateText;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.AlternateText = value;
			}
		}
 
		/// <summary>
		/// Gets or sets the WIDTH attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Width">HtmlInputElement.Width</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.Width"/> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int Width
		{
			// Width, Height, Alignment and the spacing properties repeat Image's members against
			// the input element. Keep the two classes in step when either changes.
			get
			{
				this.VerifyElement();
				return this.InputElement.Width;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Width = value;
			}
		}

		/// <summary>
		/// Gets or sets the HEIGHT attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Height">HtmlInputElement.Height</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.Height"/> property.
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
				return this.InputElement.Height;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Height = value;
			}
		}


		/// <summary>
		/// Gets or sets the ALIGN attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Alignment">HtmlInputElement.Alignment</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.Alignment"/> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public ImageAlignment Alignment
		{
			get
			{
				this.VerifyElement();
				return this.InputElement.Alignment;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Alignment = value;
			}
		}


		/// <summary>
		/// Gets or sets the horizontal padding (in pixels) to the left and right of the image.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.HorizontalSpace">HtmlInputElement.HorizontalSpace</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.HorizontalSpace"/> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public int HorizontalSpace
		{
			// Padding is passed through unconverted, in pixels per the summary, as in
			// Image.HorizontalSpace.
			get
			{
				this.VerifyElement();
				return this.InputElement.HorizontalSpace;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.HorizontalSpace = value;
			}
		}

		/// <summary>
		/// Gets or sets the vertical padding (in pixels) above and below the image.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.VerticalSpace">HtmlInputElement.VerticalSpace</see> property.
		/// </para>
		/// <para>
		/// This property mimics the <see cref="Image.VerticalSpace"/> property.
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
				return this.InputElement.VerticalSpace;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.VerticalSpace = value;
			}
		}
		#endregion

		#region " Base class overrides "
		/// <summary>
		/// Event raised when this instance is deserialized.
		/// </summary>
		/// <param name="sender">The <see cref="object"/> which raised this event.</param>
		/// <remarks><para>This event is raised when this object is fully deserialized.</para></remarks>
		public override void OnDeserializationComplete(object sender)
		{
			// Only forwards to the base; any extra step belongs after this call. No
			// GetAllowedTargetType override exists here, so the accepted element type stays
			// Input's HtmlInputElement and any INPUT element can be wrapped as an ImageButton.
			base.OnDeserializationComplete(sender);
		}

		#endregion
	}
}
