/*
 * Wraps a native HTML object from a browser process as a Target, and routes typed .NET event
 * subscriptions to native events through shared, reference-counted proxies. Initialize must run
 * first: it stores the adapter, process, server, browser, document and native object that the
 * other members read. AddEventHandler and RemoveEventHandler keep one proxy per HtmlObjectEventKey
 * in EventProxies and attach or detach it only on the first add and the last remove. When the
 * process needs invocation, attach and detach run through Process.Invoke with wrappers that log
 * failures. Disposal can detach every remaining proxy, then drops the native object and pointer
 * under SyncRoot.
 */
using System;
using System.Reflection;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;

using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Virtual;
using RaltaRix.ApplicationFramework;

namespace RaltaRix.Adapters.Web
{
	[ToolboxItem(false)]
	public abstract class HtmlObject : Target
	{
		#region Delegates

		protected delegate HtmlElement					GetElementDelegate();
		protected delegate HtmlFormElement				GetFormElementDelegate();
		protected delegate HtmlElementCollection		GetElementCollectionDelegate();
		protected delegate HtmlElementCollection		GetElementsByIdAndTagNameDelegate(string id, string tagName, bool useCache);
		protected delegate HtmlElementCollection		GetElementsByTagNameDelegate(string tagName, bool useCache);
		protected delegate HtmlWindow					GetWindowDelegate();
		/// <summary>
		/// Signatures passed to Process.Invoke so that attach and detach run on the thread that
		/// owns the process objects.
		/// </summary>
		protected delegate void							SafeAttachEventDelegate(string name, HtmlObjectEventProxy proxy);
		protected delegate void							SafeDetachEventDelegate(string name, HtmlObjectEventProxy proxy);

		#endregion
		#region Fields

		/// <summary>
		/// Maps each HtmlObjectEventKey to its single HtmlObjectEventProxy; the proxy's Count
		/// tracks how many handlers share it.
		/// </summary>
		private HybridDictionary				mEventProxies;
		private bool							mIsDisposed;
		private bool							mConnected;
		private object							mNativeObject;
		private HtmlBrowser						mBrowser;
		private InternetExplorerServer			mServer;
		private IWindowsProcess					mProcess;
		private IWindowsAdapter					mAdapter;
		private HtmlDocument					mDocument;
		private HtmlNativePointer				mPointer;
		private SafeAttachEventDelegate			mSafeAttachEventDelegate;
		private SafeDetachEventDelegate			mSafeDetachEventDelegate;

		#endregion
		#region Properties

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual HtmlBrowser Browser
		{
			get { return mBrowser; }
		}

        [Browsable(false)]
        public virtual InternetExplorerServer InternetExplorerServer
        {
            get { return mServer; }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual IWindowsProcess Process
		{
			get { return mProcess; }
		}

		[Browsable(false)]
		public override bool IsDisposed
		{
			get { return mIsDisposed; }
		}

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public virtual HtmlDocument Document
		{
			get { return mDocument; }
		}

		[Browsable(false)]
		public virtual HtmlNativePointer Pointer
		{
			get 
            {
                // Dispose nulls mPointer, so a disposed object throws instead of returning null.
                if(mIsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                
                return mPointer; 
            }
		}

        [Browsable(false)]
        public virtual bool Connected
        {
            get { return mConnected; }
            set { mConnected = value; }
        }

        [Browsable(false)]
		public virtual object NativeObject
        {
            get 
            {
                if(mIsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                
                return mNativeObject;
            }
        }
    
        [Browsable(false)]
		public virtual IWindowsAdapter Adapter
		{
			get { return mAdapter; }
		}

		/// <summary>
		/// Created lazily, so objects that never subscribe allocate no dictionary.
		/// </summary>
		protected virtual IDictionary EventProxies
		{
			get 
			{
				if(mEventProxies == null)
					mEventProxies = new HybridDictionary();
					
				return mEventProxies;
			}
		}

		#endregion
		#region Public Methods

		/// <summary>
		/// Only adapter, document and nativeObject are checked for null; process, server and
		/// browser are stored as given.
		/// </summary>
		public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			if(adapter == null)
				throw new ArgumentNullException("adapter");
			if(document == null)
				throw new ArgumentNullException("document");
			if(nativeObject == null)
				throw new ArgumentNullException("nativeObject");

			mAdapter		= adapter;
			mDocument		= document;
			mBrowser		= browser;
            mServer         = server;
			mProcess		= process;
			mNativeObject	= nativeObject;
			mPointer		= new HtmlNativePointer(nativeObject);
        }

        public override string ProcessObjectId
        {
            get { return mServer.ProcessObjectId; }
        }

        public override string RootProcessObjectId
        {
            get { return mServer.RootProcessObjectId; }
        }


        public override string RootWindowObjectId
        {
            get { return mServer.RootWindowObjectId; }
        }

        public void SignalInitialized()
		{
			OnInitialized(EventArgs.Empty);
		}

		#endregion
		#region Protected Methods

		protected override void AddEventHandler(object key, Delegate handler)
		{
			// Keys that are not HtmlObjectEventKey go straight to the base handler list and get no
			// native proxy.
			HtmlObjectEventKey	k = key as HtmlObjectEventKey;

			if(k == null)
			{
				base.AddEventHandler(key, handler);
			}
			else
			{
				HtmlObjectEventProxy	proxy = EventProxies[key] as HtmlObjectEventProxy;
			
				if(proxy == null)
				{
					// The proxy type follows the handler's delegate type, so the first handler
					// added for a key fixes how that key's native event is translated; any other
					// delegate type gets the plain HtmlObjectEventProxy.
					if(handler is System.Windows.Forms.KeyPressEventHandler)
						proxy = new HtmlObjectKeyPressEventProxy(this, k);
					else if(handler is System.Windows.Forms.KeyEventHandler)
						proxy = new HtmlObjectKeyEventProxy(this, k);
					else if(handler is System.Windows.Forms.MouseEventHandler)
						proxy = new HtmlObjectMouseEventProxy(this, k);
					else if(handler is System.EventHandler<CutCopyPasteEventArgs>)
						proxy = new HtmlObjectCutCopyPasteEventProxy(this, k);
					else
						proxy = new HtmlObjectEventProxy(this, k);

                    string name = k.Event;

                    // Off the owning thread, the attach runs through SafeAttachEvent, which logs
                    // and swallows errors, so the proxy is still recorded and counted even if
                    // attaching failed.
                    if(Process.InvokeRequired)
                    {
                        if(mSafeAttachEventDelegate == null)
                            mSafeAttachEventDelegate = new SafeAttachEventDelegate(SafeAttachEvent);

	                    Process.Invoke(mSafeAttachEventDelegate, new object[] { name, proxy });
                    }
                    else
                    {
                        try 
	                    {	        
		                    // On this direct path a failed attach is rethrown, so the proxy is not
		                    // stored, Count is not raised and the handler is not added.
		                    AttachEvent(name, proxy);
	                    }
	                    catch(Exception ex)
	                    {
		                    Diagnostic.PublishException(ex, null);
                            // note the throw here, so that exception can be handled explicitly in proxies
                            // (this is specifically different behavior than below)
                            throw;
	                    }
                    }
					
                    EventProxies.Add(key, proxy);
				}	

				// Example: two handlers on one key give Count 1 then 2, and the native event is
				// attached only once, on the first.
				proxy.Count++;

				base.AddEventHandler(key, handler);
			}
		}

		protected override void RemoveEventHandler(object key, Delegate handler)
		{
			if(key is HtmlObjectEventKey)
			{
				HtmlObjectEventProxy		proxy = EventProxies[key] as HtmlObjectEventProxy;
				
				if(proxy != null)
				{
					// Continuing the example, removing both handlers takes Count from 2 to 1 to 0,
					// and only the last removal detaches and drops the proxy.
					proxy.Count--;

					if(proxy.Count <= 0)
					{
						// If the process has exited, the native detach is skipped, but the proxy
						// is still removed from EventProxies below.
						if(!Process.HasExited)
						{
							string name = ((HtmlObjectEventKey)key).Event;

					        if(Process.InvokeRequired)
					        {
						        if(mSafeDetachEventDelegate == null)
							        mSafeDetachEventDelegate = new SafeDetachEventDelegate(SafeDetachEvent);

						        Process.Invoke(mSafeDetachEventDelegate, new object[] { name, proxy });
					        }
					        else
					        {
        						try
        						{
							        DetachEvent(name, proxy);
						        }
						        catch(Exception ex)
						        {
							        Diagnostic.PublishException(ex, null);
						        }
					        }
						}

						EventProxies.Remove(key);
					}
				}
			}

            // Runs for every key, including non-proxy keys and keys with no recorded proxy.
            base.RemoveEventHandler(key, handler);
		}

		protected virtual void DisconnectEvents()
		{
            // skip this behavior if the browser is quitting
            bool processQuitting = (this.InternetExplorerServer != null && this.InternetExplorerServer.Browser != null 
                && this.InternetExplorerServer.Browser.IsQuitting);

			if(!processQuitting && EventProxies.Count > 0)
			{
				try
				{
					// Each detach has its own try, so one failure is logged and the remaining
					// proxies are still detached before Clear runs.
					foreach(HtmlObjectEventProxy proxy in EventProxies.Values)
					{
						try
						{
							DetachEvent(proxy.Key.Event, proxy);
						}
						catch(Exception ex)
						{
							Diagnostic.PublishException(ex, null);
						}		
					}

					EventProxies.Clear();
				}
				catch(Exception ex)
				{
					Diagnostic.PublishException(ex, null);
				}		
			}
		}

		/// <summary>
		/// Subclasses bind the proxy to the named native event; AddEventHandler, RemoveEventHandler
		/// and DisconnectEvents are the callers in this class.
		/// </summary>
		protected abstract void AttachEvent(string name, HtmlObjectEventProxy proxy);
		protected abstract void DetachEvent(string name, HtmlObjectEventProxy proxy);

        /// <summary>
        /// Call to dispose, but keep from disconnecting.
        /// </summary>
        public virtual void DisposeWithoutDisconnecting()
        {
            Dispose(true, false);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invoke target for attaching; it logs errors instead of throwing, unlike the direct
        /// attach path in AddEventHandler.
        /// </summary>
        protected void SafeAttachEvent(string name, HtmlObjectEventProxy proxy)
        {
	        try 
	        {	        
		        AttachEvent(name, proxy);
	        }
	        catch(Exception ex)
	        {
		        Diagnostic.PublishException(ex, null);
	        }
	    }

        protected void SafeDetachEvent(string name, HtmlObjectEventProxy proxy)
        {
	        try 
	        {	        
		        DetachEvent(name, proxy);
	        }
	        catch(Exception ex)
	        {
		        Diagnostic.PublishException(ex, null);
	        }
	    }

		protected override void Dispose(bool disposing)
		{
            // The disconnect flag follows disposing, so the finalizer path (disposing false) never
            // detaches events.
            Dispose(disposing, disposing);
		}

        protected virtual void Dispose(bool disposing, bool disconnect)
		{
			if(disposing)
			{
				// The lock and the mIsDisposed check make only the first disposing call detach and
				// clear the native references; base.Dispose(true) still runs on every call.
				lock(SyncRoot)
				{
					if(!mIsDisposed)
					{
						// Detach happens before the fields are cleared because proxies are
						// detached while the object is still marked live.
						if(disconnect)
							DisconnectEvents();

						mIsDisposed		= true;
            			mNativeObject	= null;
						mPointer		= null;
					}

					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		#endregion
	}
}
