/*
 * Designer that ties the virtual adapter to the Button control by returning typeof(Button) from
 * GetControlType; every other design-time behavior comes from VirtualControlDesigner.
 */
using System;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;


namespace RaltaRix.Adapters.Virtual.Design
{
	/// <summary>
	/// Virtual Adapter designer for the Adapters.Controls.Button implementation 
	/// </summary>
	/// <since>5.1.1</since>
	public class VirtualButtonDesigner : VirtualControlDesigner
	{
		/// <summary>
		/// Returns Control Type for VirtualButtonDesigner
		/// </summary>
		/// <returns>Type of the Button Control served by this designer</returns>
		public override Type GetControlType()
		{
			return typeof( Button );
		}
	}
}
