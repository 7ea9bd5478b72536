using System;
using System.ComponentModel;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Base of the form controls (MdiChild and the like): a control that attaches to a target that
	/// implements IFormBaseTarget.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class FormBase : Control
	{
		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IFormBaseTarget);
		}
	}
}
