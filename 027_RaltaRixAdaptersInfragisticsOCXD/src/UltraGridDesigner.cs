/*
 * Derives from WindowDesigner and changes only one thing: the control type it reports, which is
 * always UltraGridControl.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.InfragisticsOCX.Design
{
	/// <summary>
	/// Design-time logic, represented by a designer, provides the runtime and design-time behavior of a UltraGrid.
	/// </summary>
	public class UltraGridDesigner : Adapters.Windows.Design.WindowDesigner
	{
		/// <summary>
		/// Returns the control type on which the ControlDesigner operates.
		/// </summary>
		/// <returns>A <see cref="T:System.Type"></see> of the type of control.</returns>
		public override Type GetControlType()
		{
			// This is a fixed type with no instance state, so every call returns the same value.
			return typeof (UltraGridControl);
		}
	}
}
