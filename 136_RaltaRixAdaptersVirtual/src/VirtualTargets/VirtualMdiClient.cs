/*
 * Wraps a remote MDI client area as a target: the three commands that tile or cascade its child
 * windows go to the IVirtualMdiClient interface with this object's id. Initialize must run before
 * any of them to bind that interface.
 */
using System.ComponentModel;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;

using RaltaRix.Adapters.Windows;

using System.Data.Common;
using RaltaRix.Extensions;


namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
	/// <summary>
	/// Summary description for VirtualMDIClient.
	/// </summary>
	[Designer("RaltaRix.Adapters.Virtual.Design.VirtualMdiClientDesigner,RaltaRix.Adapters.Virtual.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualMdiClient : VirtualControl , IMdiClientTarget
	{
		protected IVirtualMdiClient mVirtualMdiClient;

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The explicit cast throws InvalidCastException if the object found is not an
			// IVirtualMdiClient.
			mVirtualMdiClient = (IVirtualMdiClient)GetIVirtualControl(virtualControls);
			base.Initialize (uri, virtualControls, container);
		}

		public void TileChildrenHorizontally()
		{
			mVirtualMdiClient.TileChildrenHorizontally(ref mObjectId);
		}
		public void TileChildrenVertically()
		{
			mVirtualMdiClient.TileChildrenVertically(ref mObjectId);
		}
		public void CascadeChildren()
		{
			mVirtualMdiClient.CascadeChildren(ref mObjectId);
		}
	}
}
