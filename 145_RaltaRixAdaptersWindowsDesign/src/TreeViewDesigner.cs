/*
 * Tells the designer framework that this designer's control type is the TreeView adapter control.
 */
using System;

namespace RaltaRix.Adapters.Windows.Design
{
	public class TreeViewDesigner:WindowDesigner
	{

		#region Public Methods

		public override Type GetControlType()
		{
			return typeof(RaltaRix.Adapters.Controls.TreeView);
		}

		#endregion

	}
}
