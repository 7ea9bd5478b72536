/*
 * Designer for ComboBoxDynamic that keeps everything from VirtualComboBoxDesigner and overrides
 * only GetControlType, which returns typeof(ComboBoxDynamic) instead of the ComboBox type.
 */
using System;

using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Virtual Adapter designer for the Adapters.Controls.ComboBoxDynamic implementation 
	/// </summary>
	/// <since>5.1.1</since>
	public class VirtualComboBoxDynamicDesigner : VirtualComboBoxDesigner
	{
		/// <summary>
		/// Returns Control Type for VirtualComboBoxDynamicDesigner
		/// </summary>
		/// <returns>Type of the ComboBoxDynamic Control served by this designer</returns>
		public override Type GetControlType()
		{
			return typeof( ComboBoxDynamic );
		}
	}
}
