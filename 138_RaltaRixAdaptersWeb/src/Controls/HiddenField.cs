using System.Drawing;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Reflection;
using RaltaRix.Collections;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents an HTML form HIDDEN <see cref="HtmlInputElement">element</see>.
	/// </summary>
	[ToolboxBitmap(typeof(HiddenField), "HiddenField.bmp")]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class HiddenField : Input
	{
		#region " Constructors "
		/// <summary>
		/// Constructs a new <see cref="HiddenField"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public HiddenField(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="HiddenField"/> instance.
		/// </summary>
		public HiddenField()
		{
		}
		#endregion

		#region " Properties "
	
		/// <summary>
		/// Gets or sets the DEFAULTVALUE of the control's underlying element.
		/// </summary>
		/// <remarks>This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.DefaultValue">HtmlInputElement.DefaultValue</see> property.</remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public string DefaultValue
		{
			// DefaultValue is the value the markup started with, while Value holds the current
			// one; a form reset goes back to this value.
			get
			{
				// VerifyElement runs before every access because InputElement is an "as" cast and
				// yields null when the wrapped element is not an HtmlInputElement.
				this.VerifyElement();
				return this.InputElement.DefaultValue;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.DefaultValue = value;
			}
		}
 
		/// <summary>
		/// Gets or sets the VALUE of the underlying element.
		/// </summary>
		/// <remarks>This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Value">HtmlInputElement.Value</see> property.</remarks>
		[Torrovio.RaltaRix.Sensitive]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Value
		{
			// Both accessors act on the live element, so each read reflects edits made in the page
			// since the last call.
			get
			{
				this.VerifyElement();
				return this.InputElement.Value;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Value = value;
			}
		}
	
		#endregion
	}
}
