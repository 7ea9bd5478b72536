/*
 * Supplies a window designer that only overrides GetControlType, reporting the Grid control type
 * to the WindowDesigner base.
 */
namespace RaltaRix.Adapters.FarpointList.Design
{
	using System;

	/// <summary>
	/// <para>Window designer for the Farpoint list adapter.</para>
	/// </summary>
	public class FarpointListDesigner : RaltaRix.Adapters.Windows.Design.WindowDesigner
	{
		/// <summary>
		/// Gets the type of the <b>Grid</b> control handled by this designer.
		/// </summary>
		public override Type GetControlType()
		{
			// Yields a Type object rather than a control instance, so no Grid is created here.
			return typeof( RaltaRix.Adapters.Controls.Grid );
		} 
	}
}
