/*
 * Wraps a remote object element as an external-content container. Initialize picks the native
 * element out of the supplied controls, throws if there is none, and then lets the base
 * initialize. NativeObjectElement throws after disposal, and UseMap reads the element's usemap
 * through it with the inherited mObjectId. The map target compares that UseMap value when it
 * searches OBJECT elements.
 */
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Utility;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlObjectElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class VirtualHtmlObjectElementTarget : VirtualHtmlExternalContentContainerTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlObjectElementTarget
	{
		private const string ClassName = "VirtualHtmlObjectElementTarget";

		#region properties
		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLObjectElement";}
		}

		#endregion
		#region IHtmlObjectElementTarget Members

		#region attributes

		/// <summary>
		/// Null until Initialize finds a match; no dispose override clears it in this class.
		/// </summary>
		private IVirtualHtmlObjectElement mNativeObjectElement = null;

		#endregion

		public IVirtualHtmlObjectElement NativeObjectElement
		{
			get
			{
				if(this.IsDisposed)
					throw new System.ObjectDisposedException(this.GetType().Name);

				return mNativeObjectElement;
			}
		}

		public string UseMap
		{
			// May return null; the map lookup skips null usemaps.
			get{return NativeObjectElement.GetUseMap(ref mObjectId);}
		}

		#endregion

		#endregion
		#region IInitializable Members

		/// <summary>
		/// First match in array order wins, and the check happens before base.Initialize.
		/// </summary>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			//get the object element
			foreach(object control in virtualControls)
			{
				if(control is IVirtualHtmlObjectElement)
				{
					mNativeObjectElement = (IVirtualHtmlObjectElement)control;
					break;
				}
			}

			if(mNativeObjectElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlObjectElement not found in virtualControls list");

			base.Initialize(uri, virtualControls, container);
		}

		#endregion
	}
}
