/*
 * Status bar designer that keeps everything from StatusBarDesigner and changes only the reported
 * control type, which becomes the framework's StatusBar wrapper.
 */
using System;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Adapters.Controls;

namespace RaltaRix.Adapters.MicrosoftOCX.Design
{
	/// <summary>
	/// Summary description for MSStatusBarDesigner.
	/// </summary>
	public class MSStatusBarDesigner : StatusBarDesigner
	{
		/// <summary>
		/// - This method returns wrapper that is used to model behaviour and expose events from MSStatusBar, 
		/// that is StatusBar in RaltaRix framework.
		/// </summary>
		/// <returns>Returns StatusBar that further contains more specific information about MSStatusBar.</returns>
		public override Type GetControlType()
		{
			// No designer state is consulted, so every call gives the same StatusBar type.
			return typeof(StatusBar);
		}
	}
}
