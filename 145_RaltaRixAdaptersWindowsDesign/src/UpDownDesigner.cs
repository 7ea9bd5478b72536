/*
 * Tells the designer framework that this designer's control type is the UpDown adapter control.
 */
using System;

namespace RaltaRix.Adapters.Windows.Design
{
	public class UpDownDesigner:WindowDesigner
	{
		#region Public Methods

		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.UpDown);
		}

		#endregion

	}
}
