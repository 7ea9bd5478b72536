/*
 * Exposes a remote navigation element. Navigate sends the given data to the proxy with the
 * element's object URI. The remote Navigating event is passed on to local handlers with the same
 * once-only hook and last-handler unhook rules used by the other targets, and the handlers' Cancel
 * flag goes back to the remote side. The view, view-child flag and navigation style are stored at
 * Initialize and are read-only afterwards.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Siebel.SiebelOpenUI;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
	#region Designer Attribute
	[Designer("RaltaRix.Adapters.Siebel.Design.SiebelOpenUINavControlDesigner,RaltaRix.Adapters.Siebel.Design",
			 "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	#endregion
	public class SiebelOpenUINavTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelNavElement>, ISiebelNavElement
	{
		#region Event Handling

		#region Events
		protected static readonly object NavigatingEvent = new object();
		#endregion
		#endregion

		#region Fields

		private SiebelOpenUIViewTarget mView;
		private bool mIsViewChild;
		private SiebelNavStyle mNavStyle;

		#endregion

		#region Construction and Disposal
		/// <summary>
		/// The three extra values are stored before the base setup runs. A target set up through
		/// the base overload keeps the defaults: null view, false and the enum's zero value.
		/// </summary>
		public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServerVirtualContainer server, HtmlBrowser browser, HtmlDocument document, object nativeObject, Torrovio.Remoting.IpcUri uri, SiebelOpenUIViewTarget view, bool isViewChild, SiebelNavStyle navStyle)
		{
			this.mView = view;
			this.mIsViewChild = isViewChild;
			this.mNavStyle = navStyle;

			base.Initialize(adapter, process, server, browser, document, nativeObject, uri);
		}
		#endregion

		#region Properties 
		public SiebelOpenUIViewTarget View
		{
			get { return mView; }
		}

		public bool IsViewChild
		{
			get { return mIsViewChild; }
		}

		public SiebelNavStyle NavStyle
		{
			get { return mNavStyle; }
		}
		#endregion

		#region Public overrides 
		#endregion

		#region Properties provided thru the proxy 
		#endregion

		#region ISiebelNavElement Members

		/// <summary>
		/// The data string is passed to the remote element as it is.
		/// </summary>
		public void Navigate(string data)
		{
			mVirtualInterface.Navigate(ref mObjectUri, data);
		}

		public event SiebelNavEventHandler Navigating
		{
			add
			{
				AddEventHandler(NavigatingEvent, value);

				if (!this.SubscribedEvents.Contains(NavigatingEvent))
				{
					mVirtualInterface.Navigating += new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelNavEventHandler(this.NavigatingEventHandler);
					this.SubscribedEvents.Add(NavigatingEvent);
				}
			}
			remove
			{
				this.RemoveEventHandler(NavigatingEvent, value);

				// The proxy is detached only after the last local handler is removed. During
				// container destruction the detach is skipped, but the key is still cleared.
				if (!this.IsEventHandlerRegister(NavigatingEvent) && this.SubscribedEvents.Contains(NavigatingEvent))
				{
					if (!((IWindow)mContainer).IsDestroying)
						mVirtualInterface.Navigating -= new RaltaRix.Adapters.SiebelOpenUI.Interfaces.SiebelNavEventHandler(this.NavigatingEventHandler);

					this.SubscribedEvents.Remove(NavigatingEvent);
				}
			}
		}
		/// <summary>
		/// Both the data and caption from the remote side are passed to local handlers, and a true
		/// Cancel vetoes the navigation.
		/// </summary>
		private bool NavigatingEventHandler(string data, string caption)
		{
			global::RaltaRix.Adapters.Siebel.SiebelNavEventArgs e = new RaltaRix.Adapters.Siebel.SiebelNavEventArgs(data, caption);
			FireEvent(NavigatingEvent, e);
			return e.Cancel;
		}
		#endregion
	}
}
