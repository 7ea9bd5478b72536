/*
 * Extends the Windows window designer and changes only the control type it reports for designed
 * tables.
 */
using System;

namespace RaltaRix.Adapters.Gupta.Design {
	public class TableDesigner:RaltaRix.Adapters.Windows.Design.WindowDesigner{
		#region GetControlType

		/// <summary>
		/// Returns the type of the object being designed.
		/// </summary>
		/// <returns>The type of control being designed.</returns>
		public override Type GetControlType(){
			// A fixed type, the same for every instance.
			return typeof(RaltaRix.Adapters.Controls.Grid);
		}
		#endregion
	}
}
