#region Namespace Inclusions

using System;
using System.ComponentModel;
using System.Drawing;

using Torrovio.Remoting;

using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;

#endregion

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	#region VirtualControlWindowHost
	/// <summary>
	/// A virtual control that hosts a native window: Window is the window target of the handle the remote
	/// IVirtualControlWindowHost reports, or null while it has none.
	/// </summary>
	[Designer(VirtualDesignerDefinitions.DESIGNERS_NAMESPACE + ".VirtualControlWindowHostDesigner," + VirtualDesignerDefinitions.DESIGNER_REFERENCE, VirtualDesignerDefinitions.DESIGNER_REFERENCE)]
	public class VirtualControlWindowHost : VirtualControl
	{
		IVirtualControlWindowHost		mVirtualControlWindowHost;

		/// <summary>
		/// Initializes the target.
		/// </summary>
		/// <param name="uri">URI for remote object activation</param>
		/// <param name="virtualControls">The remote object activated</param>
		/// <param name="container">The virtual container for this target.</param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			mVirtualControlWindowHost = (IVirtualControlWindowHost)VirtualControl.GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}

		/// <summary>
		/// Gets the window target of the hosted native window; read remotely on every access.
		/// </summary>
		[Browsable(false)]
		public IWindow Window
		{
			get
			{
				IntPtr hwnd = new IntPtr((long)mVirtualControlWindowHost.GetWindowHwnd(ref mObjectId));
				return hwnd == IntPtr.Zero ? null : Adapter.GetWindow(hwnd);
			}
		}
	}
	#endregion
}
