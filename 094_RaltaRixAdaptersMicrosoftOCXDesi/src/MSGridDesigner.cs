/*
 * Designer for grid controls that reports the framework's Grid wrapper as its control type and
 * keeps all other behaviour from WindowDesigner.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.MicrosoftOCX.Design
{
	/// <summary>
	/// Internal design target for MS grids.
	/// </summary>
	public class MSGridDesigner : WindowDesigner
	{
		/// <summary>
		/// - This method returns wrapper that is used to model behaviour and expose events from MSGrid, 
		/// that is Grid in RaltaRix framework.
		/// </summary>
		/// <returns>
		/// Returns Grid that further contains more specific information about MS Grid.
		/// </returns>
		public override Type GetControlType()
		{
			// The type object is returned rather than an instance, and it is the same on every
			// call because no designer state is read.
			return typeof(Grid);
		}
	}
}
