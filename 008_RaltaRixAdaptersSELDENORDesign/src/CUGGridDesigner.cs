/*
 * Window designer subclass whose only change is the control type it reports.
 */
using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.SELDENOR.Design
{
	public class CUGGridDesigner : WindowDesigner
	{
		public override System.Type GetControlType()
		{
			// Always Grid, whatever the instance state.
			return typeof (Grid);
		}
	}
}
