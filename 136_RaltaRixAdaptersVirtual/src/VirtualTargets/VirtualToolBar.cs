#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Torrovio.Remoting;

using RaltaRix;
using RaltaRix.Extensions;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Virtual.Interfaces;

using Value = System.Int32;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualToolBar
	[ToolboxBitmap(typeof(ToolStrip))]
	[Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualToolBarDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]	
	public class VirtualToolBar : VirtualControl, IToolBarTarget
	{
	#region Private Members
		IVirtualToolBar                 mVirtualToolBar;
	#endregion
	#region Initialization
		/// <summary>
		/// Initializes the target.
		/// </summary>
		/// <param name="uri">URI for remote object activation</param>
		/// <param name="virtualControls">The remote object activated</param>
		/// <param name="container">The virtual container for this target.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The remote interface is taken from the activated objects before base.Initialize
			// runs. The cast throws if the object found is not an IVirtualToolBar.
			mVirtualToolBar = (IVirtualToolBar)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}
	#endregion
		/// <summary>
		/// Gets the buttons of the toolbar: its child targets.
		/// </summary>
		[Browsable(false)]
		public System.Collections.IList Buttons
		{
			get { return GetTargets(); }
		}

		/// <summary>
		/// Performs the Click action on the Toolbar
		/// </summary>
		/// <param name="buttonText"></param>
		public void PerformClick(string buttonText)
		{
			// mObjectId is passed by ref, so the remote call can update the identifier that later
			// calls on this wrapper use.
			mVirtualToolBar.PerformClick(ref mObjectId, buttonText);
		}

		/// <summary>
		/// Shows the Dropdown menu associated with the item
		/// </summary>
		/// <param name="buttonText"></param>
		public void ShowDropDownMenu(string buttonText)
		{
			// The button is named by its text. The text is forwarded as given, with no check on
			// this side.
			mVirtualToolBar.ShowDropDownMenu(ref mObjectId, buttonText);
		}
	}

	#endregion
}
