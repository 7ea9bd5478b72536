/*
 * A toolbar control that adds no behavior of its own; its only change is the allowed target type
 * it reports.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.PowerBuilder
{
	/// <summary>
	/// An RaltaRix control of type <see cref="RaltaRix.Adapters.Controls.ToolBar"/> that is associated with
	/// a Powerbuilder Toolbar object
	/// </summary>
	[ToolboxBitmap(typeof(ToolStrip))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class PowerBuilderToolBarControl : RaltaRix.Adapters.Controls.ToolBar
	{
		/// <summary>
		/// Returns the expected type of the Target to which this <see cref="Control"/> instance
		/// will bind.  This is a Virtual Control of type <see cref="IToolBarTarget"/>
		/// </summary>
		/// <returns></returns>
		protected override Type GetAllowedTargetType()
		{
			// Any target implementing IToolBarTarget qualifies, not just one concrete PowerBuilder
			// type.
			return typeof(IToolBarTarget);
		}
	}
}
