/*
 * Wraps a remote list-item element. Initialize picks the native element out of the supplied
 * controls before the base initializes, and it throws if there is none. GetInnerText and
 * SetInnerText go through NativeListItemElement, which throws after disposal, and pass the
 * inherited mObjectId by reference. Managed disposal clears the reference and runs the base
 * dispose while holding SyncRoot. No release call is made on the native element.
 */
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using System.ComponentModel;
using RaltaRix.Utility;
using Torrovio.Remoting;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlListItemElementDesigner,RaltaRix.Adapters.Web.WebBase.Design","RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.WebBase.Controls.WebControl), "System.Web.UI.WebControls.BulletedList.bmp")]
	[ToolboxItem(false)]
	public class VirtualHtmlListItemElementTarget : VirtualHtmlElementTarget, RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlListItemElementTarget
	{
		#region IVirtualHtmlListItemElement Interface Members

		#region Properties

		[Browsable(false)]
		public IVirtualHtmlListItemElement NativeListItemElement
		{
			get
			{
				if(this.IsDisposed)
					throw new System.ObjectDisposedException(this.GetType().Name);

				return mListItemElement;
			}
		}

		#endregion
		#endregion

		#region Attributes

		/// <summary>
		/// Null before Initialize and after Dispose(true).
		/// </summary>
		IVirtualHtmlListItemElement mListItemElement = null;

		#endregion

		#region IInitializable Members

		/// <summary>
		/// Takes the first matching control in array order; later matches are ignored.
		/// </summary>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			//get the list item element
			foreach(object control in virtualControls)
			{
				if(control is IVirtualHtmlListItemElement)
				{
					mListItemElement = (IVirtualHtmlListItemElement)control;
					break;
				}
			}

			if(mListItemElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlListItemElement not found in virtualControls list");

			base.Initialize(uri, virtualControls, container);
		}

		#endregion

		#region IDisposable Members

		protected override void Dispose(bool disposing)
		{
			// Only the managed path clears the field under the lock; finalizer-style disposal
			// skips the lock and goes straight to the base.
			if(disposing)
			{
				lock(this.SyncRoot)
				{
					mListItemElement = null;
					// Runs inside the lock, so the field clear and the base teardown happen as one
					// step under SyncRoot.
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}

		#endregion

		#region ITarget Members

		public override string VirtualClassName
		{
			get{return "HTMLListItemElement";}
		}

		#endregion

		#region IVirtualHtmlListItemElement Interface Members

		#region  Methods

		[Browsable(true), ReadOnly(false), Description("Gets the text content assigned to this element.")]
		public string GetInnerText(int maxTextLength)
		{
			// The length limit is passed straight to the native call; this method does no trimming
			// of its own.
			return NativeListItemElement.GetInnerText(ref mObjectId, maxTextLength);
		}

		[Browsable(true), ReadOnly(false), Description("Sets the text content assigned to this element.")]
		public void SetInnerText(string text)
		{
			NativeListItemElement.SetInnerText(ref mObjectId, text);
		}

		#endregion

		#endregion
	}
}
