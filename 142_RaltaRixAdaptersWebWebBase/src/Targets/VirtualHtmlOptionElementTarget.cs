/*
 * Wraps a remote option element. Initialize requires an IVirtualHtmlOptionElement among the
 * controls and takes the first one before the base initializes. Selected and Value read and write
 * it through NativeOption, which throws after disposal, passing the inherited mObjectId by
 * reference. On managed disposal the reference is cleared and the base disposed while holding
 * SyncRoot. Without a native element Initialize throws, and the base never initializes.
 */
using System;
using RaltaRix.Adapters.Targets;
using Torrovio.RaltaRix;
using System.ComponentModel;
using System.Drawing;
using Torrovio.Automation;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using Torrovio.Remoting;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Virtual;
namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlOptionElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.RadioButton), "RadioButton.bmp")]
	public class VirtualHtmlOptionElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlOptionElementTarget
	{
		#region IVirtualHtmlOptionElement Interface Members

		#region Properties

		[Browsable(false)]
		public IVirtualHtmlOptionElement NativeOption
		{
			get
			{
				if(this.IsDisposed)
					throw new System.ObjectDisposedException(this.GetType().Name);

				return mIOptionElement;
			}
		}

		/// <summary>
		/// Virtual so subclasses can change selection handling; here it is a direct native read and
		/// write.
		/// </summary>
		public virtual bool Selected
		{
			get{return NativeOption.GetSelected(ref mObjectId);}
			set{NativeOption.SetSelected(ref mObjectId, value);}
		}

		/// <summary>
		/// The option's own value, not its display text.
		/// </summary>
		public override string Value
		{
			get{return NativeOption.GetValue(ref mObjectId);}
			set{NativeOption.SetValue(ref mObjectId, value);}
		}

		#endregion
		#endregion

		#region public properties

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLOptionElement";}
		}

		#endregion
		#endregion

		#region Attributes

		/// <summary>
		/// Null before Initialize and after Dispose(true).
		/// </summary>
		IVirtualHtmlOptionElement mIOptionElement = null;

		#endregion

		#region IInitializable Members

		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			//get the option element
			foreach(object control in virtualControls)
			{
				// Later matches in the array are ignored.
				if(control is IVirtualHtmlOptionElement)
				{
					mIOptionElement = (IVirtualHtmlOptionElement)control;
					break;
				}
			}

			if(mIOptionElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlOptionElement not found in virtualControls list");

			base.Initialize(uri, virtualControls, container);
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			// The lock is taken only on the managed path; the other path calls the base directly.
			if(disposing)
			{
				lock(this.SyncRoot)
				{
					mIOptionElement = null;
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}

		#endregion
	}
}
