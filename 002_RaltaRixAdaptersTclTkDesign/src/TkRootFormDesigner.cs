/*
 * Ties the TkRootForm control type to the virtual container window designer base.
 */
using RaltaRix.Adapters.TclTk.Controls;
using RaltaRix.Adapters.Virtual.Design;
using System.Windows.Forms;

namespace RaltaRix.Adapters.TclTk.Design
{
	public class TkRootFormDesigner : VirtualControlContainerWindowDesigner
	{
		#region Overrides

		public override System.Type GetControlType()
		{
			// Supplies the type object only; no form instance is created.
			return typeof(TkRootForm);
		}

		#endregion
	}
}
