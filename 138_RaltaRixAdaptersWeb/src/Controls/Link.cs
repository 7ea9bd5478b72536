using System;
using System.Drawing;
using System.ComponentModel;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Collections;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents an HTML <see cref="HtmlAnchorElement">anchor element</see>.
	/// </summary>
	/// <remarks>
	/// <para>By definition, this element does <b>not</b> implement <see cref="IFormControl"/>.
	/// Thus, attachment to a particular <see cref="HtmlFormElement">form element</see>
	/// does not occur or apply.</para>
	/// </remarks>
	/// <seealso cref="LinkCollection"/>
	[ToolboxBitmap(typeof(Link), "HyperLink.bmp")]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class Link : WebControl
	{
		#region " Constructors "
		/// <summary>
		/// Constructs a new <see cref="Link"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public Link(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="Link"/> instance.
		/// </summary>
		public Link()
		{
		}
		#endregion

		#region " Link specific "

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
		new protected HtmlAnchorElement AnchorElement
		{
			get
			{
				// Null when Element is not an HtmlAnchorElement; each public member calls
				// VerifyElement first.
				return this.Element as HtmlAnchorElement;
			}
		}

		#endregion

		#region " Properties "

		/// <summary>
		/// Gets or sets the url (i.e., <i>href</i>) value of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlAnchorElement.Href">HtmlAnchorElement.Href</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Url
		{
			// Url uses the same document conversion pair as Image.Source. Href goes through
			// StringFromUri on read, and the new string goes through UriFromString on write.
			get
			{
				this.VerifyElement();
				return this.AnchorElement.Document.StringFromUri(this.AnchorElement.Href);
			}
			set
			{
				this.VerifyElement();
				this.AnchorElement.Href = this.AnchorElement.Document.UriFromString(value);
			}
		}

		/// <summary>
		/// Gets or sets the NAME attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlAnchorElement.Name">HtmlAnchorElement.Name</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string HtmlName
		{
			// Link does not implement IFormControl, per the class remarks, so this HtmlName stands
			// on its own rather than serving a form mapping.
			get
			{
				this.VerifyElement();
				return this.AnchorElement.Name;
			}
			set
			{
				this.VerifyElement();
				this.AnchorElement.Name = value;
			}
		}

		/// <summary>
		/// Gets or sets the TARGET attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>
		/// This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlAnchorElement.Target">HtmlAnchorElement.Target</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string HtmlTarget
		{
			// TARGET is passed as given. Link derives from WebControl, so there is no FormElement
			// or value event here.
			get
			{
				this.VerifyElement();
				return this.AnchorElement.Target;
			}
			set
			{
				this.VerifyElement();
				this.AnchorElement.Target = value;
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
			// Restricts wrapping to anchors, matching the AnchorElement cast and the element check
			// in LinkCollection.
			return typeof(HtmlAnchorElement);
		}

		/// <summary>
		/// Event raised when this instance is deserialized.
		/// </summary>
		/// <param name="sender">The <see cref="object"/> which raised this event.</param>
		/// <remarks><para>This event is raised when this object is fully deserialized.</para></remarks>
		public override void OnDeserializationComplete(object sender)
		{
			// Only forwards to the base; any extra step belongs after this call.
			base.OnDeserializationComplete(sender);
		}
		#endregion
	}
}
