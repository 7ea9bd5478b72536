/*
 * Ties the SECCustomToolBar designer to the ToolBar control type through one WindowDesigner
 * override, and keeps no state.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.RogueWave.ObjectiveGrid.Design
{
	/// <summary>
	/// Designer class for <b>SECCustomToolBar</b> control.
	/// </summary>
	public class SECCustomToolBarDesigner : WindowDesigner
	{
		/// <summary>
		/// Returns the type of the control that the designer automates.
		/// </summary>
		/// <returns>The type of the control that this designer automates.</returns>
		public override Type GetControlType()
		{
			// Reports the shared ToolBar type, not a type named after SECCustomToolBar.
			return typeof(ToolBar);
		}
	}
}
