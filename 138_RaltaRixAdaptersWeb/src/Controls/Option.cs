using System;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Represents a <see cref="HtmlOptionElement">form element option</see>.
	/// </summary>
	public class Option
	{
		#region " Constructors "

		/// <summary>
		/// Constructs a new <see cref="Option"/> instance.
		/// </summary>
		/// <param name="option">The underlying MSHTML option element.</param>
		internal Option(HtmlOptionElement option)
		{
			// No null check is made. The only constructor is internal, so instances come from this
			// assembly, such as the OptionCollection indexer.
			mOption = option;
		}
		#endregion

		#region " Properties "

		/// <summary>
		/// Gets or sets the option's text value on a form element SELECT control.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Text
		{
			get
			{
				return this.mOption.Text;
			}
			set
			{
				this.mOption.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the option's underlying form element VALUE attribute.
		/// </summary>
		[Torrovio.RaltaRix.Sensitive]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public string Value
		{
			get
			{
				return this.mOption.Value;
			}
			set
			{
				this.mOption.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether the option is selected.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool Selected
		{
			// Reads and writes go straight to the option element, with no VerifyElement step as in
			// the controls.
			get
			{
				return this.mOption.Selected;
			}
			set
			{
				this.mOption.Selected = value;
			}
		}

		/// <summary>
		/// Gets the index of this item within <see cref="Select.Options"/> collection.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int Index
		{
			// Read from the element on every call rather than stored.
			get
			{
				return this.mOption.Index;
			}
		}
		#endregion

		#region " Fields "

		/// <summary>
		/// Each OptionCollection lookup builds a new Option around its element, so two reads of the
		/// same index give different Option objects.
		/// </summary>
		private HtmlOptionElement mOption;
		#endregion
	}
}
