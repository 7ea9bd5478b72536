using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// A text box: a text box control that attaches to an ITextBoxTarget.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class TextBox : TextBoxBase
	{
		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(ITextBoxTarget);
		}
	}
}
