/*
 * Designer that ties the virtual adapter to the CheckBox control by returning typeof(CheckBox)
 * from GetControlType; every other design-time behavior comes from VirtualControlDesigner.
 */
using System;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Virtual Adapter designer for the Adapters.Controls.CheckBox implementation 
	/// </summary>
	/// <since>5.1.1</since>
	public class VirtualCheckBoxDesigner : VirtualControlDesigner
	{
		/// <summary>
		/// Returns Control Type for VirtualCheckBoxDesigner
		/// </summary>
		/// <returns>Type of the CheckBox Control served by this designer</returns>
		public override Type GetControlType()
		{
			return typeof( CheckBox );
		}
	}
}
