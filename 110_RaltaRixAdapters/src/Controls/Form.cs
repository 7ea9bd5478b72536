using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// A top-level form: a form control that attaches to an IFormTarget.
	/// </summary>
	[ToolboxBitmap(typeof(System.Windows.Forms.Form))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class Form : FormBase
	{
		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IFormTarget);
		}
	}
}
