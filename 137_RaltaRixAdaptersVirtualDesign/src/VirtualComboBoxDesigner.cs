/*
 * Designer that ties the virtual adapter to the ComboBox control by returning typeof(ComboBox)
 * from GetControlType; every other design-time behavior comes from VirtualControlDesigner.
 */
using System;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Virtual Adapter designer for the Adapters.Controls.ComboBox implementation 
	/// </summary>
	/// <since>5.1.1</since>
	public class VirtualComboBoxDesigner : VirtualControlDesigner
	{
		/// <summary>
		/// Returns Control Type for VirtualComboBoxDesigner
		/// </summary>
		/// <returns>Type of the ComboBox Control served by this designer</returns>
		public override Type GetControlType()
		{
			return typeof( ComboBox );
		}
	}
}
