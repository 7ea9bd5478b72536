/*
 * Base class for HTML element targets whose work is done by a remote object of interface type T,
 * reached over IPC. Initialize keeps the IPC URI, builds an ObjectUri from its object id and keeps
 * the server as the container. It also creates the typed proxy through the server's invoke
 * manager, then runs the HtmlElement setup. Derived targets pass mObjectUri by ref on every proxy
 * call. SubscribedEvents records which proxy events are currently hooked.
 */
using System;
using System.Collections.Generic;

using Torrovio.Interop;

using RaltaRix;

using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;

using Torrovio.Remoting;

namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
	public class SiebelOpenUIHtmlTarget<T> : HtmlElement
	{
		#region Fields

		protected T mVirtualInterface;

		protected IpcUri mUri;
		protected ObjectUri mObjectUri;
		protected IVirtualControlContainer mContainer;

		#endregion

		#region Construction and Disposal
		public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServerVirtualContainer server, HtmlBrowser browser, HtmlDocument document, object nativeObject, IpcUri uri)
		{

			mUri = uri;
			mObjectUri = new ObjectUri(uri.ObjectId);
			mContainer = server;

			// create the proxy
			mVirtualInterface = RaltaRixIPCProxy.CreateProxy<T>(uri, (IInvokeManagementService)server.ContainerHelper.InvokeManager, true, false);

			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}
		#endregion

		#region Fire events out of Core


		protected override void InternalPropertyChangeHandler(object sender, HtmlElementEventArgs args)
		{
			// The null-conditional call lets a null property name fall through the switch, and
			// ToLower makes the match case-insensitive. The base handler runs afterwards in every
			// case.
			switch (args.PropertyName?.ToLower())
			{
				case "value":
					FireEvent(ChangeEvent, args);
					break;
			}
			base.InternalPropertyChangeHandler(sender, args);
		}

		readonly List<object> mSubscribedEvents = new List<object>();

		protected List<object> SubscribedEvents
		{
			get { return mSubscribedEvents; }
		}
		#endregion
	}
}
