using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// A rich text box: a text box control that attaches to an IRichTextBoxTarget.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.RichTextBox))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class RichTextBox : TextBoxBase
	{
		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IRichTextBoxTarget);
		}
	}
}
