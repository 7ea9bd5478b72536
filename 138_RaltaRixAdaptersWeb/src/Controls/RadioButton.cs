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
	/// Represents an HTML <see cref="HtmlInputElement">INPUT element</see> of type "RADIO".
	/// </summary>
	/// <seealso cref="IFormControl"/>
	[ToolboxBitmap(typeof(RadioButton), "RadioButton.bmp")]
	[DesignerCategory("Code"), ToolboxItem(false)]
	public class RadioButton : Input
	{
		#region " Constructors "
		/// <summary>
		/// Constructs a new <see cref="RadioButton"/> instance.
		/// </summary>
		/// <param name="isTemporary">Indicates whether the instance is temporary.</param>
		public RadioButton(bool isTemporary) : base(isTemporary)
		{
		}

		/// <summary>
		/// Constructs a new <see cref="RadioButton"/> instance.
		/// </summary>
		public RadioButton()
		{
		}
		#endregion

		#region " Properties "

		
		/// <summary>
		/// Gets or sets the default CHECKED attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.DefaultChecked">HtmlInputElement.DefaultChecked</see> property.
		/// </para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Advanced)]
		public bool DefaultChecked
		{
			// DefaultChecked is the markup's initial state, and Checked is the current one. A form
			// reset restores Checked from this value.
			get
			{
				this.VerifyElement();
				return this.InputElement.DefaultChecked;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.DefaultChecked = value;
			}
		}
 
		/// <summary>
		/// Gets or sets the VALUE attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Value">HtmlInputElement.Value</see> property.</para>
		/// </remarks>
		[Torrovio.RaltaRix.Sensitive]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Value
		{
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
 
		/// <summary>
		/// Gets or sets the CHECKED attribute of the underlying element.
		/// </summary>
		/// <remarks>
		/// <para>This property is the object model's corresponding 
		/// management class representation of the MSHTML
		/// <see cref="HtmlInputElement.Checked">HtmlInputElement.Checked</see> property.</para>
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool Checked
		{
			// Per HTML, checking a radio button unchecks the others with the same name in its
			// group, so setting true here can change sibling controls.
			get
			{
				this.VerifyElement();
				return this.InputElement.Checked;
			}
			set
			{
				this.VerifyElement();
				this.InputElement.Checked = value;
			}
		}
 
		/// <summary>
		/// Uncheck the radio button.
		/// </summary>
		/// <remarks>
		/// <para>This method sets the <see cref="Checked"/> property to <b>false</b>.</para>
		/// </remarks>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void Uncheck()
		{
			// Uncheck can leave a group with no checked button, a state a user cannot reach by
			// clicking.
			this.VerifyElement();
			this.InputElement.Checked = false;
		}

		/// <summary>
		/// Check the radio button.
		/// </summary>
		/// <remarks>
		/// <para>This method sets the <see cref="Checked"/> property to <b>true</b>.</para>
		/// </remarks>
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void Check()
		{
			// Same as setting Checked to true, with the same effect on the rest of the group.
			this.VerifyElement();
			this.InputElement.Checked = true;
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
			// Only forwards to the base. With no GetAllowedTargetType override, any
			// HtmlInputElement is accepted, as Input allows.
			base.OnDeserializationComplete(sender);
		}

		#endregion
	}
}
