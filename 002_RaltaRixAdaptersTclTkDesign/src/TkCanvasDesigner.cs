/*
 * Ties the TkCanvas control type to the virtual control designer base by overriding one method.
 */
using RaltaRix.Adapters.TclTk.Controls;
using RaltaRix.Adapters.Virtual.Design;
using System.Windows.Forms;

namespace RaltaRix.Adapters.TclTk.Design
{
	public class TkCanvasDesigner : VirtualControlDesigner
	{
		#region Overrides

		public override System.Type GetControlType()
		{
			// Returns the type object only, creating no canvas.
			return typeof(TkCanvas);
		}

		#endregion
	}
}
