/*
 * Declares a container window designer whose GetControlType override returns the
 * TNabStringGridControl type.
 */
using System;
using RaltaRix.Adapters.Delphi.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Delphi.Design
{
	class TNabStringGridDesigner : VirtualControlContainerWindowDesigner
	{
		#region Overrides of ControlDesigner
		public override Type GetControlType()
		{
			// Comes from RaltaRix.Adapters.Delphi.Controls, the only project namespace imported
			// besides the design base.
			return typeof(TNabStringGridControl);
		}
		#endregion
	}
}
