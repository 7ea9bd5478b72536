/*
 * A plain control for a single PowerBuilder toolbar item; it only declares which target type it
 * accepts.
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
	/// An RaltaRix control that is associated with a Powerbuilder Toolbar Item
	/// </summary>
	[ToolboxBitmap(typeof(ToolStripButton))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public class ToolBarItemControl : RaltaRix.Adapters.Controls.Control
	{
		/// <summary>
		/// Returns the expected type of the Target to which this instance
		/// will bind.  This is a Virtual Control of type <see cref="IButtonTarget"/>
		/// </summary>
		/// <returns></returns>
		protected override Type GetAllowedTargetType()
		{
			// Toolbar items bind as button targets, so any IButtonTarget is accepted.
			return typeof(IButtonTarget);
		}
	}
}
