/*
 * Declares a container window designer whose GetControlType override returns the ListBox type.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Virtual.Design;

namespace RaltaRix.Adapters.Delphi.Design
{
	public class TOutlineDesigner : VirtualControlContainerWindowDesigner
	{
		#region Overrides of ControlDesigner
		public override Type GetControlType()
		{
			// ListBox comes from RaltaRix.Adapters.Controls, not from a Delphi-specific controls
			// namespace.
			return typeof(ListBox);
		}
		#endregion
	}
}
