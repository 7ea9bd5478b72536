/*
 * Keeps browser and document targets for one MSHTML server window in step with load, unload, frame
 * and element-change notifications. These arrive in two ways. Translator IPC messages are queued
 * by InternalCustomIpcMessageReceived and fanned out by IETranslatorIpcMessageDequeued. Other
 * notifications come as calls on the events object returned from OnCustomMessageReceived. Each
 * document handler first runs on the notification thread, records or checks a per-document
 * last-load timestamp under mDocumentLastLoadLock, then re-posts itself with Process.BeginInvoke
 * to work on targets. There, RetrieveDocument builds the HtmlBrowser or standalone HtmlDocument
 * once, and MatchDocument hands it to the matching service. Moving under the hidden server window
 * sets mIgnore, which silences most handlers.
 */
using System.Runtime.InteropServices;
using Torrovio.Diagnostics;
using Torrovio.Memory;
using mshtml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ComponentModel;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.NativeInterfaces;
using RaltaRix.Adapters.Windows;
using IServiceProvider = RaltaRix.Adapters.Web.NativeInterfaces.IServiceProvider;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using Torrovio.Interop;
using Torrovio.Interop.Services;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// Represents an Internet Explorer window.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.Design.InternetExplorerServerDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxItem(false)]
    public class InternetExplorerServer : RaltaRix.Adapters.Windows.Targets.Control, ILogicalContainer
    {
        /// <summary>
        /// Event raised when a document has been retrieved.
        /// </summary>
        public event EventHandler DocumentRetrieved
        {
            add
            {
                // Handlers are kept in the inherited Events list under the static
                // DocumentRetrievedEvent key. RetrieveDocument raises them through FireEvent once
                // retrieval succeeds.
                Events.AddHandler(DocumentRetrievedEvent, value);
            }
            remove
            {
                Events.RemoveHandler(DocumentRetrievedEvent, value);
            }
        }

        /// <summary>
        /// Subscribers of WindowAdded. While this holds at least one handler, the server is hooked
        /// to Process.WindowCreated, so the process-wide event is only watched while someone
        /// listens here.
        /// </summary>
        private WindowEventHandler mWindowAdded;

        /// <summary>
        /// Event raised when a window is created under this window (the window of a control an object or embed
        /// element hosts).
        /// </summary>
        public event WindowEventHandler WindowAdded
        {
            add
            {
                // The process hook is made only when the first handler arrives, so adding several
                // handlers still subscribes OnProcessWindowCreated once.
                if (mWindowAdded == null && Process != null)
                    Process.WindowCreated += OnProcessWindowCreated;
                mWindowAdded += value;
            }
            remove
            {
                mWindowAdded -= value;
                // The hook is removed only after the last handler is gone, mirroring the add path.
                if (mWindowAdded == null && Process != null)
                    Process.WindowCreated -= OnProcessWindowCreated;
            }
        }

        private void OnProcessWindowCreated(object sender, WindowEventArgs args)
        {
            // Walks every ancestor, starting at the new window's parent rather than the window
            // itself. The event fires once, at the first ancestor whose handle equals this
            // server's, so windows nested at any depth below it count. For example, a window whose
            // parent's parent is this server is reported.
            for (IWindow parent = args.Window.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Handle == Handle)
                {
                    mWindowAdded?.Invoke(this, args);
                    return;
                }
            }
        }

        [Browsable(false)]
        public HtmlBrowser Browser
        {
            get
            {
                // Null until RetrieveDocument obtains a top-level browser. RetrieveDocument only
                // sets it on the path where the adapter does not ignore the main browser.
                return mBrowser;
            }
        }

        [Browsable(false)]
        public HtmlDocument Document
        {
            get
            {
                // With a browser, the browser's document is returned. Otherwise the standalone
                // document built by CreateHtmlDocument is returned, which may be null.
                return mBrowser == null ? mDocument : mBrowser.Document;
            }
        }

        [Browsable(false)]
        public HtmlDocument DocumentWithoutReadyState
        {
            get
            {
                // Same choice as Document, but reads the browser's DocumentWithoutReadyState
                // instead. The unload and id-lookup paths use this property.
                return mBrowser == null ? mDocument : mBrowser.DocumentWithoutReadyState;
            }
        }

        [Browsable(false)]
        public uint DocumentId
        {
            get
            {
                // The browser's id takes precedence over the standalone document's, and 0 means
                // neither exists. GetDocumentFromId compares incoming ids against this value, so
                // an id of 0 arriving with no browser or document yields null from
                // DocumentWithoutReadyState.
                if (mBrowser != null) return mBrowser.DocumentId;
                if (mDocument != null) return mDocument.DocumentId;
                return 0;
            }
        }

        [Browsable(false)]
        public bool IsDocumentRetrieved
        {
            get
            {
                // Set by RetrieveDocument after a successful retrieval. It is cleared when the
                // standalone document is disposed or when retrieval throws. This makes
                // RetrieveDocument a one-shot per document.
                return mIsDocumentRetrieved;
            }
        }

        public override void NotifyReparent()
        {
            // Base reparent handling is skipped when the new parent has the hidden server window
            // class. The Parent setter deals with that case through HandleIeServerIfHidden
            // instead.
            string parentClassName = WindowHelper.GetWindowClassName(ParentHandle);

            // skip processing these innocous re-parenting 
            // requests, since they'll be thrown away 
            if (parentClassName != HIDDEN_IE_SERVER_CLASSNAME)
            {
                base.NotifyReparent();
            }
        }

        /// <summary>
        /// Gets or sets the parent of this element.
        /// </summary>
        /// <remarks>Handles NULL parent.  Sets embedded classification.</remarks>
        public override IWindow Parent
        {
            get
            {
                return base.Parent;
            }
            set
            {
                // Runs before base.Parent is assigned, so the documents are unloaded while this
                // target still has its old parent. An exception rethrown there leaves the parent
                // unchanged.
                HandleIeServerIfHidden(value);

                base.Parent = value;

                // The outer server is looked for exactly two levels up, at the new parent's
                // parent. Any other kind of window there makes the cast give null, and the server
                // is then treated as top level.
                if (value != null && value.Parent != null)
                {
                    mParentInternetExplorerServer = value.Parent.Parent as InternetExplorerServer;
                    // The cached host object belongs to the old position, so it is cleared here.
                    // EmbeddedBrowserHostObject resolves it again on its next read.
                    mEmbeddedBrowserHostObject = null; //reset
                }
                else
                {
                    mParentInternetExplorerServer = null;
                    mEmbeddedBrowserHostObject = null;
                }
            }
        }

        /// <summary>
        /// RaltaRix gets confused by documents that are re-parented to hidden windows.  There is no html object for them 
        /// in the embedded browser host's parent, and on web page exit, the system has no 
        /// way of disposing the targets that would otherwise get GC'd.
        /// </summary>
        /// <param name="newParent">The new parent of this IEServer target</param>
        void HandleIeServerIfHidden(IWindow newParent)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("HandleIeServerIfHidden - newParent:{0}, WindowClassName:{1}, mIgnore:{2}", newParent, newParent == null ? "null" : newParent.WindowClassName, mIgnore));
            // Only a move under the hidden server class triggers the teardown. Moves to any other
            // parent, or to null, do nothing here.
            if (newParent != null && newParent.WindowClassName == HIDDEN_IE_SERVER_CLASSNAME)
            {
                try
                {
                    // mIgnore is never cleared anywhere in this class, so the teardown runs at
                    // most once. From then on, OnMatch, both MatchDocument overloads,
                    // ReAttachEmbeddedWebBrowser and the load, frame-load and element handlers
                    // return early. The two unload handlers have no such check.
                    if (!mIgnore)
                    {
                        // Sometimes we see IE Server (this object) getting re-parented to a hidden window.
                        // When that happens, we should re-initialize the state of this object, disposing 
                        // the dependents, such that we're getting fresh document loaded events with fresh
                        // HTML for when someone calls Attach on the web page. 
                        mIgnore = true;
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.Parent.set({0}) : Re-parenting IE Server to hidden window.  All documents in this window will be disposed, since they are no longer needed.", this));
                        // Unload all of the documents in this IE browser.  Pass DateTime.MaxValue to ensure 
                        // all of these documents are torn down currently.   
                        UnloadDocument(Document, DateTime.MaxValue);
                    }
                }
                catch (Exception ex)
                {
                    // Ignorable web exceptions are only traced and the reparent continues. mIgnore
                    // stays set even when the unload fails, because it was assigned first.
                    if (WebAdapter.IsIgnorableWebException(ex))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while re-parenting IE Server", this, ex.GetType().Name));
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                    }
                    else
                    {
                        // An actual problem.  Interesting.  Propagate it.
                        Diagnostic.PublishException(ex);
                        // Rethrowing here aborts the Parent setter before base.Parent is assigned.
                        throw;
                    }
                }
            }
        }
        public bool IsEmbeddedBrowser
        {
            get
            {
                // True only after the Parent setter found an InternetExplorerServer at the new
                // parent's parent.
                return mParentInternetExplorerServer != null;
            }
        }

        /// <summary>
        /// Returns the parent Internet Explorer server.
        /// </summary>
        public InternetExplorerServer ParentInternetExplorerServer
        {
            get
            {
                return mParentInternetExplorerServer;
            }
        }

        [ReadOnly(true)]
        public HtmlObjectElement EmbeddedBrowserHostObject
        {
            get
            {
                // Lazy resolution: when the server is embedded and nothing is cached, the parent
                // server's browser is asked to resolve embedded browsers for this server. The
                // getter then returns whatever the field holds afterwards. The value is only
                // filled if that resolution stores it, for instance through the setter below.
                // Otherwise null comes back and the call is repeated on the next read.
                if (IsEmbeddedBrowser && mEmbeddedBrowserHostObject == null)
                {
                    ParentInternetExplorerServer.Browser.ResolveEmbeddedBrowsersToHtmlObject(this);
                }
                return mEmbeddedBrowserHostObject;
            }
            set
            {
                mEmbeddedBrowserHostObject = value;
            }
        }

        #region Methods
        #region public

        public override void Initialize(IntPtr hwnd)
        {
            // Base initialization comes first, and everything after it uses Site and Adapter.
            base.Initialize(hwnd);

            // The matching service is looked up with 'as', so it may be null. The remoting service
            // is required: without it, initialization fails with ServiceNotAvailableException
            // before any parser or queue exists.
            mHtmlMatchingService = Site.GetService(typeof(IHtmlMatchingService)) as IHtmlMatchingService;

            IScoutRemotingService remotingService = Site.GetService(typeof(IScoutRemotingService)) as IScoutRemotingService;
            if (remotingService == null)
            {
                throw new ServiceNotAvailableException(typeof(IScoutRemotingService));
            }
            // Registers the translator parser under IE_TRANSLATOR_APPLICATION_ID, the same id
            // InternalCustomIpcMessageReceived checks. This lets messages with that id reach that
            // method in unmarshalled form, which it requires.
            remotingService.RegisterParser(IE_TRANSLATOR_APPLICATION_ID, new IETranslatorIpcMessageParser());
            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this, "Message parser for IE translator custom IPC messages has been registered");

            // The queue is created last. EventsObject only builds the events object while this
            // queue exists, and every dequeued message still goes through the handlers'
            // Process.InvokeRequired check before any target is touched.
            mIpcMessageQueue = new InternetExplorerServerIpcMessageQueue(Adapter);
            mIpcMessageQueue.IETranslatorIpcMessageDequeued += IETranslatorIpcMessageDequeued;
        }

        protected override void Dispose(bool disposing)
        {
            // Managed teardown runs in this order: browser, standalone document, IPC queue, then
            // events object. Each handler is unhooked before its source is disposed, so no late
            // notification reaches a half-disposed server. Fields are nulled, so a second Dispose
            // skips them.
            if (disposing)
            {                
                if (mBrowser != null)
                {
                    Diagnostic.TraceVerbose(String.Format("InternetExplorerServer.Dispose: Disposing browser ({0:X})", mBrowser.DocumentId));
                    mBrowser.Dispose();
                    mBrowser = null;
                }
                
                if (mDocument != null)
                {
                    Diagnostic.TraceVerbose(String.Format("InternetExplorerServer.Dispose: Disposing document ({0:X})", mDocument.DocumentId));
                    mDocument.Dispose();
                    mDocument = null;
                }

                //do IPC stuff cleanup ...
                if (mIpcMessageQueue != null)
                {
                    mIpcMessageQueue.IETranslatorIpcMessageDequeued -= IETranslatorIpcMessageDequeued;
                    mIpcMessageQueue.Dispose();
                    mIpcMessageQueue = null;
                }

                // With the queue already gone, EventsObject will not recreate this object once the
                // field is nulled.
                if (mEventsObject != null)
                {
                    mEventsObject.OnDocumentLoaded -= OnDocumentLoadedEventHandler;
                    mEventsObject.OnDocumentLoading -= OnDocumentLoadingEventHandler;
                    mEventsObject.OnDocumentUnloaded -= OnDocumentUnloadedEventHandler;
                    mEventsObject.OnFrameLoaded -= OnFrameLoadedEventHandler;
                    mEventsObject.OnFrameUnloaded -= OnFrameUnloadedEventHandler;
                    mEventsObject.OnElementChanged -= OnElementChangedEventHandler;
                    mEventsObject.Dispose();
                    mEventsObject = null;
                }
            }

            // Base disposal runs last, after this class's own resources are released.
            base.Dispose(disposing);
        }

        public override System.Collections.ICollection GetTargets(IControl control)
        {
            var list = new System.Collections.Generic.List<ITarget>();
            // Document already applies the browser-or-standalone choice. A null document, or a
            // ready state value below 3, yields an empty list rather than the base targets.
            HtmlDocument doc = Document;

            if (doc != null && ((int)doc.ReadyState >= 3))
            {
                // Control types are compared exactly, so subclasses of WebPage or Control fall
                // through and also get the empty list.
                if (control.GetType() == typeof(RaltaRix.Adapters.Web.Controls.WebPage))
                {
                    WebPage webPage = control as WebPage;
                    if (webPage != null)
                    {
                        list.Add(doc);
                        // A global web page also gets documents from frames. It walks doc.Frames
                        // and adds every document each frame's browser reports. Frames without a
                        // browser are skipped.
                        if (webPage.IsGlobal)
                        {
                            // add frames
                            foreach (HtmlFrameElement frame in doc.Frames)
                            {
                                if (frame.FrameBrowser != null)
                                {
                                    foreach (HtmlDocument childDoc in frame.FrameBrowser.AllDocuments)
                                        list.Add(childDoc);
                                }
                            }
                        }
                    }
                }
                else if (control.GetType() == typeof(RaltaRix.Adapters.Controls.Control))
                {
                    // A plain Control gets the base class's targets; no HTML documents are added.
                    return base.GetTargets(control);
                }
            }
            return list;
        }

        public bool GetFocused(int timeout)
        {
            try
            {
                // Asks the window itself, through a custom message with a timeout, for the focus
                // window. The server counts as focused only when the answer is its own handle. A
                // timeout or send failure is traced and reported as not focused.
                var focusWindow = SendMessageService.SendMessage(Handle, BrokersInterop.WM_OS_GET_FOCUS, IntPtr.Zero, IntPtr.Zero, timeout);
                return Handle == focusWindow;
            }
            catch (System.Exception ex)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while getting Focused", this, ex.GetType().Name));
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                return false;
            }
        }

        public bool GetFocused()
        {
            WindowsAdapterBase adapter = Adapter as WindowsAdapterBase;
            // Without a WindowsAdapterBase there is no send timeout to use, so the result is false
            // and nothing is sent.
            return adapter != null && GetFocused(adapter.SendMessageTimeout);
        }

        #endregion

        #region Protected/Private

        protected override void OnMatch(object sender, EventArgs e)
        {
            // The whole check runs under SyncRoot, so matching cannot overlap with other work
            // holding the same lock.
            lock (SyncRoot)
            {
                if (mIgnore)
                {
                    // We're ignoring this browser for whatever reason.  
                    // If the user is running in web scraping mode, this 
                    // browser may be one of the numerous hidden, embedded
                    // browsers in the tab browser that is in the background 
                    return;
                }

                // Visibility is read before base.OnMatch, so the retry below depends on the state
                // at the start of matching, not on changes that matching itself causes.
                var visible = Visible;
                base.OnMatch(sender, e);

                // Some web sites - for example 'Yahoo News - Recent News & Headlines' - have
                // embedded browsers that are in hidden tabs.  Because of this, they're never
                // identified as an embedded browser, and therefore never have this browser class
                // assigned. If in this situation, try to match them for each idle event until they're
                // either recognized as an embedded browser, or become the top level browser.
                // Just check for visiblility in the a/c/detail - because there's no reason to 
                // do this over and over in the common case.
                if (!IsDisposed && !IsAttached && !visible)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.OnMatch({0}) : Internet Explorer server is not visible", this));

                    // This IEServer is a hidden, embedded browser, but we haven't attached to the top level web
                    // page yet.  If possible, match so we can attach AIKAAP.
                    if (Browser == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.OnMatch({0}) : Unable to match - Retrying matching on next idle event", this));
                        // MatchOnIdle asks for another attempt on a later idle event. It is only
                        // set while no browser exists, so a hidden server that already has one is
                        // not retried.
                        MatchOnIdle = true;
                    }
                }
            }
        }

        public override void OnCustomMessageReceived(ref Message m)
        {
            // Base handling runs first; the rest of the method only decides m.Result.
            base.OnCustomMessageReceived(ref m);
            InternetExplorerServerMessage command;
            try
            {
                // Converting LParam to int throws OverflowException when the pointer value does
                // not fit, and the catch turns that into DEFAULT. Enum casts themselves never
                // throw, so other numbers simply stay as undefined enum values.
                command = (InternetExplorerServerMessage)(int)m.LParam;
            }
            catch (Exception)
            {
                command = InternetExplorerServerMessage.DEFAULT;
            }
            
            // Only REQUEST_OPEN_EXTERNAL_LINKS_IN_NEW_PROCESS is answered with a flag. DEFAULT,
            // REQUEST_EVENTS_OBJECT and any undefined value all take the else branch and receive
            // the events object.
            if (command == InternetExplorerServerMessage.REQUEST_OPEN_EXTERNAL_LINKS_IN_NEW_PROCESS)
            {
                int open = 0;
                var adapter = Adapter as WindowsAdapterBase;
                if (adapter != null)
                {
                    // The result is 1 or 0. With an adapter that is not a WindowsAdapterBase, the
                    // answer is 0.
                    open = adapter.OpenExternalLinksInNewProcess ? 1 : 0;
                }
                m.Result = (IntPtr) open;
            }
            else
            {
                Guid iid = typeof(RaltaRix.Interop.External.COM.IDispatch).GUID;
                // The events object goes back to the sender as an LRESULT from LresultFromObject.
                // The receiving side turns it back into an interface with ObjectFromLresult, as
                // UnMarshalIHTMLDoc does in the other direction. LresultFromObject keeps its own
                // reference, so the local IDispatch from GetIDispatchForObject is released right
                // after.
                IntPtr iDispatch = Marshal.GetIDispatchForObject(EventsObject);

                m.Result = OleAcc.LresultFromObject(ref iid, IntPtr.Zero, iDispatch);

                Marshal.Release(iDispatch);
            }
        }

        /// <summary>
        /// The public override discards the result. Subclasses can override the protected method
        /// and use its return value.
        /// </summary>
        public override void OnCustomIpcMessageReceived(uint applicationId, uint messageId, object messageData, bool messageUnmarshalled) { InternalCustomIpcMessageReceived(applicationId, messageId, messageData, messageUnmarshalled); }
        protected virtual bool InternalCustomIpcMessageReceived(uint applicationId, uint messageId, object messageData, bool messageUnmarshalled)
        {
            bool result = false;

            // A message is handled only when three conditions hold: it carries the translator's
            // application id, its data was unmarshalled into an IETranslatorIpcMessage, and its
            // message id is defined in TranslatorEvents. Anything else is traced and passed to the
            // base handler through the !result branch below.
            if (applicationId == IE_TRANSLATOR_APPLICATION_ID)
            {
                if (messageUnmarshalled)
                {
                    if (messageData is IETranslatorIpcMessage)
                    {
                        if (Enum.IsDefined(typeof(InternetExplorerTranslatorEvents.TranslatorEvents), (int)messageId))
                        {
                            IETranslatorIpcMessage ieTranslatorMessage = (IETranslatorIpcMessage)messageData;
                            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.InternalCustomIpcMessageReceived {0}: ({1}) Document={2:X8}, TimeStamp={3:hh:mm:ss.fff}", 
                                this, (InternetExplorerTranslatorEvents.TranslatorEvents)messageId, ieTranslatorMessage.DocumentId, ieTranslatorMessage.Timestamp));

                            result = true;
                            // Queued rather than handled here. The queue later calls
                            // IETranslatorIpcMessageDequeued with the same event id and message.
                            mIpcMessageQueue.QueueIETranslatorMessage((InternetExplorerTranslatorEvents.TranslatorEvents)messageId, ieTranslatorMessage);
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.InternalCustomIpcMessageReceived - messageId {0} is not a known message", messageId));
                        }
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.InternalCustomIpcMessageReceived - messageData is not IETranslatorIpcMessage"));
                    }
                }
                else
                {
                    Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.InternalCustomIpcMessageReceived - messageData is not unmarshalled.  This method requires that the parser unmarshal the message data"));
                }
            }
            if (!result)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.InternalCustomIpcMessageReceived  {0}: Not handling IPC message for application {1:X8}", this, applicationId));
                base.OnCustomIpcMessageReceived(applicationId, messageId, messageData, messageUnmarshalled);
            }

            return result;
        }

        // Helper function to get our top level form for IE server.
        protected virtual IntPtr GetTopLevelWindow()
        {
            // Finds the top-level form above this window's handle. The method is virtual, so
            // subclasses can replace the lookup.
            return WindowHelper.GetTopParentForm(Handle);
        }

        private void IETranslatorIpcMessageDequeued(InternetExplorerTranslatorEvents.TranslatorEvents eventId, IETranslatorIpcMessage message)
        {
            // Maps each translator event to the handler the events object would otherwise call,
            // building the same argument types. DocumentInteractive and DocumentLoaded share
            // OnDocumentLoadedEventHandler and differ only in DocumentLoadedType. The three
            // element events differ only in change type. Ids without a case are dropped without a
            // trace.
            switch (eventId)
            {
                case InternetExplorerTranslatorEvents.TranslatorEvents.DocumentInteractive:
                    OnDocumentLoadedEventHandler(this, new InternetExplorerTranslatorDocumentLoadedEventArgs(message.Document, message.DocumentId, DocumentLoadedType.Interactive, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.DocumentLoaded:
                    OnDocumentLoadedEventHandler(this, new InternetExplorerTranslatorDocumentLoadedEventArgs(message.Document, message.DocumentId, DocumentLoadedType.Loaded, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.ElementAdded:
                    OnElementChangedEventHandler(this, new InternetExplorerTranslatorElementEventArgs(message.DocumentId, InternetExplorerTranslatorElementChangeType.ElementAdded, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.ElementRemoved:
                    OnElementChangedEventHandler(this, new InternetExplorerTranslatorElementEventArgs(message.DocumentId, InternetExplorerTranslatorElementChangeType.ElementRemoved, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.ElementAddedOrRemoved:
                    OnElementChangedEventHandler(this, new InternetExplorerTranslatorElementEventArgs(message.DocumentId, InternetExplorerTranslatorElementChangeType.ElementAddedOrRemoved, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.DocumentLoading:
                    OnDocumentLoadingEventHandler(this, new InternetExplorerTranslatorDocumentEventArgs(message.DocumentId, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.DocumentUnloaded:
                    OnDocumentUnloadedEventHandler(this, new InternetExplorerTranslatorDocumentEventArgs(message.DocumentId, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.FrameLoaded:
                    OnFrameLoadedEventHandler(this, new InternetExplorerTranslatorDocumentEventArgs(message.DocumentId, message.Timestamp));
                    break;
                case InternetExplorerTranslatorEvents.TranslatorEvents.FrameUnloaded:
                    OnFrameUnloadedEventHandler(this, new InternetExplorerTranslatorDocumentEventArgs(message.DocumentId, message.Timestamp));
                    break;
                default:
                    break;
            }
        }

        private void MatchDocument(HtmlBrowser browser, DateTime timeStamp)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.MatchDocument({0}), timestamp={1:hh:mm:ss.fff} - Enter", browser, timeStamp));
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }
            if (browser != null)
            {
                // An embedded server that is no longer attached is rematched through its host
                // control before the browser itself is matched.
                if (IsEmbeddedBrowser && !IsAttached)
                {
                    ReAttachEmbeddedWebBrowser();
                }

                // The document has been attached.  Make sure any changes made before now 
                // are marked pending.
                if (browser.Document != null)
                {
                    // HandleDocumentChange runs before MatchBrowser, so the matching service sees
                    // the document with this DocumentLoaded change already recorded at the event's
                    // timestamp.
                    browser.Document.HandleDocumentChange(HtmlDocumentPendingChangeType.DocumentLoaded, timeStamp);
                }
                mHtmlMatchingService.MatchBrowser(browser);
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.MatchDocument({0}) : Unable to match document, browser not found", this));
            }
        }

        private void MatchDocument(HtmlDocument document, DateTime timeStamp)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.MatchDocument({0}), timestamp={1:hh:mm:ss.fff} - Enter", document, timeStamp));
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }
            if (document != null)
            {
                // Standalone-document path. It follows the same order as the browser overload,
                // pending change first and then matching, but has no embedded re-attach step.
                document.HandleDocumentChange(HtmlDocumentPendingChangeType.DocumentLoaded, timeStamp);
                mHtmlMatchingService.MatchDocument(document);
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.MatchDocument({0}) : Unable to find document", this));
            }
        }

        private void ReAttachEmbeddedWebBrowser()
        {
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }
            // Goes from the host object element to its object window and that window's control,
            // then calls RematchChildren on that control with both flags false. This is only
            // reached from MatchDocument when IsEmbeddedBrowser is true.
            IControl parentControl = EmbeddedBrowserHostObject.ObjectWindow.Control;
            if (parentControl != null)
            {
                // Rematch and try to retain attachedness
                MatchingService.RematchChildren(parentControl, false, false);
            }

        }

        private void UnloadTopLevelDocument(DateTime unloadTime)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : UnloadTopLevelDocument, unload={1:hh:mm:ss.fff} - Enter", this, unloadTime));

            HtmlDocument topLevelDoc;
            // With a browser, its document is fetched through DocumentWithoutReadyState. With no
            // browser, the standalone document is used. A null result is handled by
            // UnloadDocument.
            if (mBrowser == null)
            {
                topLevelDoc = mDocument;
            }
            else
            {
                topLevelDoc = mBrowser.DocumentWithoutReadyState;
            }
            UnloadDocument(topLevelDoc, unloadTime);
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : UnloadTopLevelDocument - Exit", this));
        }

        /// <summary>
        /// Unloads a document based on unloadTime.
        /// </summary>
        /// <param name="document">The document to unload.</param>
        /// <param name="unloadTime">Time of the unload notification.</param>
        private void UnloadDocument(HtmlDocument document, DateTime unloadTime)
        {
            Diagnostic.TraceInfo(TraceCategory.WEB, String.Format("InternetExplorerServer.UnloadDocument - document:{0}, document.IsDisposed:{2}, unloadTime:{1:hh:mm:ss.fff}", document, unloadTime, document == null ? "null" : document.IsDisposed.ToString()));
            // Null or already disposed documents are skipped with a trace.
            if (document != null && !document.IsDisposed)
            {
                // Example: a document loaded at 10:00:05.300, and an unload stamped 10:00:05.200
                // arrives afterwards. 05.200 is not later than 05.300, so the unload is discarded.
                // Equal times are discarded too, since the test is strictly greater.
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Comparing document {1:X} - Unload={2:hh:mm:ss.fff}, Load={3:hh:mm:ss.fff}", this, document.DocumentId, unloadTime, document.LoadTime));

                // Only unload the document if the document's loadtime is greater than the unload time.
                // If it isn't, there's a good chance the unload event was received out of order, and 
                // after a new document has loaded in this position. 
                if (unloadTime > document.LoadTime)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Unloading document {1:X} - Enter - document.Browser:{2}", this, document.DocumentId, document.Browser));
                    // A document owned by a browser is unloaded through that browser; a standalone
                    // document is disposed directly.
                    if (document.Browser != null)
                    {
                        // Let browser handle unload
                        document.Browser.UnloadDocument();
                    }
                    else
                    {
                        // Dispose document
                        document.Dispose();
                    }
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Unloading document {1:X} - Exit", this, document.DocumentId));
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Unloading document {1:X} - DISCARDED", this, document.DocumentId));
                }
            }
            else
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unload canceled, document not found.", this));
            }
        }

        private void RetrieveDocument(object document, DocumentLoadedType loadedType)
        {
            // If disposed, we're done 
            if (IsDisposed || mIsDocumentRetrieved)
            {
                Diagnostic.TraceInfo(TraceCategory.WEB, String.Format("InternetExplorerServer.RetrieveDocument - Returning IsDisposed:{0}, IsDocumentRetrieved:{1}, mDocument:{2}", IsDisposed, mIsDocumentRetrieved, mDocument == null ? "null" : mDocument.DocumentIdAsString));
                // On a repeat call after a successful retrieval, nothing is rebuilt. Only the
                // LoadedType of the existing browser, or else of the standalone document, is
                // updated. For example, a DocumentLoaded message following DocumentInteractive
                // moves it from Interactive to Loaded.
                if (!IsDisposed)
                {
                    // Just update the LoadedType for the document or browser
                    if (Browser != null)
                        Browser.LoadedType = loadedType;
                    else if (mDocument != null)
                        mDocument.LoadedType = loadedType;
                }
                return;
            }
            Diagnostic.TraceInfo(TraceCategory.WEB, String.Format("InternetExplorerServer.RetrieveDocument - Enter IgnoreMainBrowser:{0}, mDocument:{1}", Adapter.IgnoreMainBrowser, mDocument == null ? "null" : mDocument.DocumentIdAsString));
            try
            {
                // In normal mode, a full browser is tried first. In ignore-main-browser mode, a
                // standalone document is built straight from the passed object.
                if (!Adapter.IgnoreMainBrowser)
                {
                    if (mBrowser == null)
                    {
                        // GetBrowser may set mIsPopup. A popup returns no browser and skips
                        // document creation below, yet still falls through to be marked retrieved
                        // and raise DocumentRetrieved with neither a browser nor a document.
                        mBrowser = GetBrowser((IHTMLDocument2)document, ref mIsPopup);
                    }

                    if (mBrowser == null && !mIsPopup)
                    {
                        IHTMLDocument3 targetDocument = document as IHTMLDocument3;
                        // When no browser is available, the document is re-read from its root
                        // element's owner document and wrapped as a standalone HtmlDocument. A
                        // missing IHTMLDocument3 or root element returns early, so the server
                        // stays unretrieved and a later load can try again.
                        if (targetDocument != null && targetDocument.documentElement != null)
                        {
                            IHTMLDocument2 nativeDocument2 = targetDocument.documentElement.document as IHTMLDocument2;
                            // A false return comes from a null document or a domain rejected at
                            // design time. It exits before the retrieved flag is set, so the next
                            // load event retries.
                            if (!CreateHtmlDocument(nativeDocument2, loadedType))
                            {
                                return;
                            }
                        }
                        else
                        {
                            Diagnostic.TraceInfo(TraceCategory.WEB, null, null, "HtmlBrowser.RefreshDocument - Unable to retrieve IHTMLDocument3 element.");
                            return;

                        }
                    }
                }
                else
                {
                    IHTMLDocument2 nativeDocument2 = document as IHTMLDocument2;
                    if (!CreateHtmlDocument(nativeDocument2, loadedType))
                    {
                        return;
                    }
                }

                // Reached when a browser or document exists, or in the popup case. Setting the
                // flag is what turns later calls into LoadedType updates.
                mIsDocumentRetrieved = true;
                FireEvent(DocumentRetrievedEvent, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                var context = new System.Collections.Specialized.NameValueCollection();
                context.Add("mDocument", mDocument == null ? "null" : mDocument.DocumentIdAsString);
                Diagnostic.PublishException(ex, context);

                // On failure, the standalone reference and the flag are reset so the next event
                // starts over. The exception is then rethrown to the handler that called in.
                mDocument = null;
                mIsDocumentRetrieved = false;
                throw;
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("InternetExplorerServer.RetrieveDocument - Exit IgnoreMainBrowser:{0}, mDocument:{1}", Adapter.IgnoreMainBrowser, mDocument == null ? "null" : mDocument.DocumentIdAsString));
            }
        }

        private bool CreateHtmlDocument(IHTMLDocument2 nativeDocument, DocumentLoadedType loadedType)
        {
            var functionName = "InternetExplorerServer.CreateHtmlDocument";
            // Documents are accepted by default. Only two cases return false: a null native
            // document, or a design-time adapter with IDomainFiltering that rejects the URL. At
            // run time no domain filter is applied.
            var filtered = true;
            var filteringService = Adapter as IDomainFiltering;
            if (nativeDocument == null)
            {
                filtered = false;
                Diagnostic.TraceWarning(TraceCategory.WEB, functionName + " - Native document is null.");
            }
            else if (Adapter.DesignTime && filteringService != null)
            {
                filtered = filteringService.IsDomainAccepted(nativeDocument.url);
            }

            if (filtered)
            {
                // The new target replaces mDocument. Disposed is hooked so OnDocumentDisposed
                // clears the field and the retrieved flag. SignalInitialized runs only after
                // LoadedType and the hook are set.
                mDocument = (HtmlDocument)TargetContainer.CreateTarget(typeof(HtmlDocument));
                mDocument.Initialize(Adapter, Process, this, null, null, nativeDocument);
                mDocument.LoadedType = loadedType;
                mDocument.Disposed += OnDocumentDisposed;
                mDocument.SignalInitialized();
                var newDoc = mDocument == null ? "null" : mDocument.DocumentIdAsString;
                Diagnostic.TraceInfo(TraceCategory.WEB, functionName + $" - Target Created mDocument:{newDoc}, IgnoreMainBrowser:{Adapter.IgnoreMainBrowser}");
            }
            return filtered;
        }

        private HtmlBrowser GetBrowser(IHTMLDocument2 htmlDocument, ref bool isPopup)
        {
            // Returns the cached browser if one exists, so only the first successful call creates
            // one.
            if (mBrowser != null)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("InternetExplorerServer.GetBrowser - Already have an instance of the browser:{0}", mBrowser));
                return mBrowser;
            }

            // The browser is reached through the document's parent window acting as a COM service
            // provider. Without one there is no browser, and the caller falls back to a standalone
            // document.
            IServiceProvider serviceProvider = htmlDocument.parentWindow as IServiceProvider;
            if (serviceProvider == null)
            {
                return null;
            }
            else
            {
                object popup;
                Guid SID_SContainerDispatch = typeof(IHTMLPopup).GUID;
                try
                {
                    // Probes for a popup by passing the IHTMLPopup GUID as both the service id and
                    // the interface id. Success means a popup: isPopup is set and null is
                    // returned. Any failure throws and falls through to the browser query. isPopup
                    // is never set back to false here.
                    serviceProvider.QueryService(ref SID_SContainerDispatch, ref SID_SContainerDispatch, out popup);
                    isPopup = true;
                    return null;
                }
                catch
                {
                    // Not a popup, so let's see if it is a top level browser; this next call will close off enough background documents
                    // to let us be able to recognize embedded browsers
                }

                object webBrowserApp;
                Guid SID_SWebBrowserApp = typeof(SHDocVw.IWebBrowserApp).GUID;
                Guid IID_IWebBrowser2 = typeof(SHDocVw.IWebBrowser2).GUID;
                try
                {
                    // Queries the IWebBrowserApp service for IWebBrowser2. Only a host that
                    // answers this query gets an HtmlBrowser target.
                    serviceProvider.QueryService(ref SID_SWebBrowserApp, ref IID_IWebBrowser2, out webBrowserApp);
                }
                catch
                {
                    // This means we are acting on a WebBrowserCtrl - and so we should never do 
                    // an OnMatch for this IE Server - so just return null, which is ok
                    return null;
                }

                SHDocVw.IWebBrowser2 webBrowser2 = (SHDocVw.IWebBrowser2)webBrowserApp;

                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, "Initializing Internet Explorer Browser...");
                // The target is created through TargetContainer and initialized with this server
                // and the IWebBrowser2, but it is not stored here. RetrieveDocument assigns it to
                // mBrowser.
                var browser = (HtmlBrowser)TargetContainer.CreateTarget(typeof(HtmlBrowser));
                browser.Initialize(Adapter, this, webBrowser2, null);
                Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this, String.Format("InternetExplorerServer.GetBrowser - Browser Initialized - mBrowser:{0}", browser));

                return browser;
            }
        }

        /// <summary>
        /// Called when a document is disposed.  Marks the document as being removed, and notifies to eliminate 
        /// it from the frame hierarchy. 
        /// </summary>
        /// <param name="sender">The sending document.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnDocumentDisposed(object sender, EventArgs e)
        {
            //also reset the 'retrieved' flag ...
            mIsDocumentRetrieved = false;
            // With no browser, Document and DocumentId then give null and 0. The next
            // RetrieveDocument builds a new standalone document.
            mDocument = null;
        }

        /// <summary>
        /// Gets the events object handed to the IE translator, creating and wiring it up on first use.
        /// </summary>
        InternetExplorerTranslatorEvents EventsObject
        {
            get
            {
                // Built only while mIpcMessageQueue exists, which is after Initialize and before
                // Dispose; otherwise null is returned. All six events point at the same handlers
                // IETranslatorIpcMessageDequeued calls, so both notification routes share one
                // path.
                if (mEventsObject == null && mIpcMessageQueue != null)
                {
                    mEventsObject = new InternetExplorerTranslatorEvents(this);
                    mEventsObject.OnDocumentLoaded += OnDocumentLoadedEventHandler;
                    mEventsObject.OnDocumentLoading += OnDocumentLoadingEventHandler;
                    mEventsObject.OnDocumentUnloaded += OnDocumentUnloadedEventHandler;
                    mEventsObject.OnFrameLoaded += OnFrameLoadedEventHandler;
                    mEventsObject.OnFrameUnloaded += OnFrameUnloadedEventHandler;
                    mEventsObject.OnElementChanged += OnElementChangedEventHandler;
                }
                return mEventsObject;
            }
        }

        private void EnsureTopLevelDocumentRetrieved(object topLevelDocument, DateTime loadTime, DocumentLoadedType loadedType)
        {
            // RetrieveDocument is a no-op after the first success, so on later loads this mostly
            // rematches: the browser when one exists, otherwise the standalone document. Both
            // MatchDocument overloads return early when mIgnore is set.
            RetrieveDocument(topLevelDocument, loadedType);
            if (Browser == null)
            {
                MatchDocument(Document, loadTime);
            }
            else
            {
                MatchDocument(Browser, loadTime);
            }
        }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// Key object for the DocumentRetrieved handler list. It is static, so every instance uses
        /// the same key in its own Events list.
        /// </summary>
        static readonly object DocumentRetrievedEvent = new object();

        void OnDocumentLoadingEventHandler(object sender, InternetExplorerTranslatorDocumentEventArgs e)
        {
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }

            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X}", this, e.DocumentId));

            try
            {
                // The first pass runs on the notification thread and only decides whether to
                // forward. The BeginInvoke below re-enters this method on the process thread,
                // where InvokeRequired is false and the else branch unloads the top-level
                // document.
                if (Process.InvokeRequired)
                {
                    //////
                    // We're likely in the press of a Pegaweb automation.  The Pegaweb code tends to lock the UI thread
                    // while it executes, so if we're executing outside of the context of that first automation call, 
                    // we're blocked endlessly.  This is bad, because WM_CUSTOM_MESSAGE never gets handled, so no events get 
                    //unmarshalled from the server, and ultimately, some of our automations in flight can get cancelled.
                    // To address the problem, we've asynchronously invoke the processing of this message (in the user process), 
                    // which will allow the UI thread of the user process to pump more message after Pegaweb's request processing
                    // has completed. The asynchronous call 'doesn't count' against the notification thread because it's 
                    // asynchronous, so we're good on multiple counts.
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Resetting flag. TimeStamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));

                    DocumentLastLoad docLoadStatus;
                    // A pending load record at or before this timestamp is consumed and the event
                    // is dropped. For example, a load recorded at .500 followed by this loading
                    // notice at .600 removes the record and returns. The queued load pass then
                    // finds no record and is discarded as well.
                    if (ShouldIgnoreUnloadEvent(e.DocumentId, e.TimeStamp, out docLoadStatus))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - DISCARDING UNPROCESSED LOAD, {2:hh:mm:ss.fff} > {3:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp, docLoadStatus.Time));
                        return;
                    }

                    //we're on a worker thread, so we can't interact with a target ....
                    HtmlDocument doc = GetDocumentFromId(e.DocumentId);
                    // The lookup only feeds the trace below; nothing on this thread touches the
                    // document.
                    if (doc != null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Flag reset.", this, e.DocumentId));
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Unable to find document.", this, e.DocumentId));
                    }

                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Invoking dispose.", this, e.DocumentId));
                    // The same sender and arguments are passed on, so the second pass sees an
                    // identical document id and timestamp.
                    Process.BeginInvoke(new EventHandler<RaltaRix.Adapters.Web.InternetExplorerTranslatorDocumentEventArgs>(OnDocumentLoadingEventHandler), new object[] { sender, e });
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Enter. Timestamp={2:hh:mm:ss.fff} ", this, e.DocumentId, e.TimeStamp));
                    // There might be no browser for this notification.  It might have been released after-the-fact
                    // if it is a browser for a hidden, embedded browser whose parent is never attached, so just unload 
                    // the main document.
                    UnloadTopLevelDocument(e.TimeStamp);
                }
            }
            catch (Exception ex)
            {
                // Every handler in this region shares this policy. Ignorable web exceptions are
                // traced; others go to Process.RaiseException, or are published when there is no
                // process.
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while loading document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loading {1:X} - Exit", this, e.DocumentId));
            }
        }

        /// <summary>
        /// Unmarshal an IHTMLDocument from an LRESULT handle
        /// </summary>
        /// <param name="doc">The boxed handle of the marshaled document</param>
        /// <returns>The unmarshaled IHTMLDocument</returns>
        object UnMarshalIHTMLDoc(object doc)
        {
            object result = null;

            // The boxed value is an LRESULT handle, and ObjectFromLresult turns it back into an
            // IHTMLDocument2 pointer. A zero pointer means the conversion failed, and null is
            // returned.
            IntPtr memHandle = (IntPtr)doc;
            Guid IID_IHTMLDocument2IID = typeof(IHTMLDocument2).GUID;
            IntPtr pIHTMLDoc = IntPtr.Zero;
            int r = OleAcc.ObjectFromLresult(memHandle, ref IID_IHTMLDocument2IID, IntPtr.Zero, ref pIHTMLDoc);

            if (pIHTMLDoc != IntPtr.Zero)
            {
                // RegisterOleMessageFilter runs only after a successful unmarshal, right after the
                // runtime wrapper for the pointer is created.
                result = Marshal.GetObjectForIUnknown(pIHTMLDoc);
                Process.RegisterOleMessageFilter();
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.UnMarshalIHTMLDoc: Could not unmarshal IHTMLDoc {0}", memHandle));
            }

            return result;
        }

        void OnDocumentLoadedEventHandler(object sender, InternetExplorerTranslatorDocumentLoadedEventArgs e)
        {
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }

            try
            {
                // The notification-thread pass records the load timestamp for this document id
                // before re-posting. An unload or loading notice that arrives before the process
                // thread runs can then see and cancel it. A newer load for the same id overwrites
                // the record.
                if (Process.InvokeRequired)
                {
                    //take care of a threading issue via sending this off to the correct thread so as not to block the notification thread 
                    lock (mDocumentLastLoadLock)
                    {
                        // we might be transitioning to a heavyweight depth where the dictionary is null
                        if (mDocumentLastLoadDictionary != null)
                        {
                            mDocumentLastLoadDictionary[e.DocumentId] = new DocumentLastLoad(e.TimeStamp);
                            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loaded {1:X} - Setting LastLoad, LastLoad={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                        }
                    }

                    // The return keeps the notification thread out of the processing block below.
                    // Only the re-posted call, with InvokeRequired false, continues past the first
                    // try.
                    Process.BeginInvoke(new EventHandler<RaltaRix.Adapters.Web.InternetExplorerTranslatorDocumentLoadedEventArgs>(OnDocumentLoadedEventHandler), new object[] { sender, e });
                    return;
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while handling document loaded event, on appropriate thread, for document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
                return;
            }

            try
            {
                // The document arrives either as a live IHTMLDocument2 or as a boxed LRESULT
                // handle, which is unmarshalled. A null result is only traced, so retrieval and
                // matching are skipped later, but the load-record check still runs.
                object document = e.Document as IHTMLDocument2;
                if (document == null)
                {
                    document = UnMarshalIHTMLDoc(e.Document);
                    if (document == null)
                    {
                        Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loaded {1:X} - Could not unmarshall browser", this, e.DocumentId));
                    }
                }

                // Diag addition for better handling of scout's inproc busted dispatch wrapper
                try
                {
                    // Diagnostic only: queries the document for the interface with the fixed GUID,
                    // traces whether it answers, and releases both pointers afterwards. An invalid
                    // cast or COM failure is published here and does not stop the load.
                    IHTMLDocument2 doc2 = (IHTMLDocument2)document;
                    if (doc2 != null)
                    {
                        IntPtr pInterface1 = IntPtr.Zero;
                        IntPtr pNDispInterface = Marshal.GetIUnknownForObject(document);
                        Guid iidICustomDoc = new Guid("8852FFB5-2754-49F1-94C3-6E414C353896");
                        if (Marshal.QueryInterface(pNDispInterface, ref iidICustomDoc, out pInterface1) == 0)
                        {
                            Diagnostic.TraceInfo(TraceCategory.WEB, "RaltaRix COM wrapper for HTML documents is in use.");
                        }
                        else
                        {
                            Diagnostic.TraceInfo(TraceCategory.WEB, "RaltaRix COM wrapper for HTML documents is not in use.");
                        }
                        if (pInterface1 != IntPtr.Zero)
                            Marshal.Release(pInterface1);

                        if (pNDispInterface != IntPtr.Zero)
                            Marshal.Release(pNDispInterface);
                    }
                }
                catch (Exception predata)
                {
                    Diagnostic.TraceInfo(TraceCategory.WEB, "Checking if the RaltaRix COM wrapper for HTML documents is in use threw an exception.");
                    Diagnostic.PublishException(predata);
                }

                DocumentLastLoad lastLoad;
                // Process-thread check against the record stored on the notification pass.
                // Example: loads stamped .100 and .300 for one id both record, leaving .300. The
                // .100 call fails (.100 < .300) and is discarded; the .300 call passes and removes
                // the record. If an unload consumed the record in between, the load is dropped
                // too.
                if (!ShouldProcessLoadEvent(e.DocumentId, e.TimeStamp, out lastLoad))
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loaded {1:X} - DISCARDED", this, e.DocumentId));
                    return;
                }

                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loaded {1:X}, Timestamp={2:hh:mm:ss.fff} - Enter", this, e.DocumentId, e.TimeStamp));
                // A document that could not be unmarshalled is skipped here, after its load record
                // has already been consumed.
                if (document != null)
                {
                    EnsureTopLevelDocumentRetrieved(document, e.TimeStamp, e.DocumentLoadedType);
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while handling document loaded event for document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    // Unlike the other handlers, this one also publishes ignorable exceptions, in
                    // addition to the warning trace.
                    Diagnostic.PublishException(ex);
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Loaded {1:X} - Exit. Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
            }
        }

        void OnDocumentUnloadedEventHandler(object sender, InternetExplorerTranslatorDocumentEventArgs e)
        {
            try
            {
                // There is no mIgnore check here, so unloads are still processed for an ignored
                // server. The notification pass drops the event when a pending load record at or
                // before its timestamp exists, consuming that record; otherwise it re-posts
                // itself. The process-thread pass unloads the top-level document, where
                // UnloadDocument's load-time test can still discard it.
                if (Process.InvokeRequired)
                {
                    //take care of a threading issue via sending this off to the correct thread so as not to block the notification thread 
                    DocumentLastLoad lastLoad;
                    if (ShouldIgnoreUnloadEvent(e.DocumentId, e.TimeStamp, out lastLoad))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - DISCARDING UNPROCESSED LOAD, {2:hh:mm:ss.fff} > {3:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp, lastLoad.Time));
                        return;
                    }

                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Resetting flag.", this, e.DocumentId));
                    // The lookup only affects the trace; the document is not touched off the
                    // process thread.
                    HtmlDocument doc = GetDocumentFromId(e.DocumentId);
                    if (doc != null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Flag reset.", this, e.DocumentId));
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Unable to find document.", this, e.DocumentId));
                    }

                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Invoking dispose. Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                    Process.BeginInvoke(new EventHandler<RaltaRix.Adapters.Web.InternetExplorerTranslatorDocumentEventArgs>(OnDocumentUnloadedEventHandler), new object[] { sender, e });
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Enter. Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                    UnloadTopLevelDocument(e.TimeStamp);
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while unloading top level document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Document Unloaded {1:X} - Exit. TimeStamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
            }
        }

        void OnFrameLoadedEventHandler(object sender, InternetExplorerTranslatorDocumentEventArgs e)
        {
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }

            try
            {
                // Same two-pass pattern as document loads. The notification pass records the
                // frame's load time and re-posts; the processing pass below checks that record.
                if (Process.InvokeRequired)
                {
                    //take care of a threading issue via sending this off to the correct thread so as not to block the notification thread 

                    // Immediately mark the fact that we've hit a new load at this document/timestamp - this means
                    // that subsequent unloads sent for this document before the invoked 'OnFrameLoaded' runs should be 
                    // safeguarded.  We do this on the notification thread to safeguard ourselves against a unloaded 
                    // event that occurs before we're on the right thread. 
                    lock (mDocumentLastLoadLock)
                    {
                        // we might be transitioning to a heavyweight depth where the dictionary is null
                        if (mDocumentLastLoadDictionary != null)
                        {
                            mDocumentLastLoadDictionary[e.DocumentId] = new DocumentLastLoad(e.TimeStamp);
                            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Loaded {1:X} - Setting LastLoad, LastLoad={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                        }
                    }

                    Process.BeginInvoke(new EventHandler<RaltaRix.Adapters.Web.InternetExplorerTranslatorDocumentEventArgs>(OnFrameLoadedEventHandler), new object[] { sender, e });
                    return;
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while loading, on appropriate thread, frame document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
                return;
            }

            try
            {
                DocumentLastLoad docLoadStatus;
                // Passes only when a record exists at or before this timestamp, so docLoadStatus
                // is non-null past this point and can be marked SKIPPED below.
                if (!ShouldProcessLoadEvent(e.DocumentId, e.TimeStamp, out docLoadStatus))
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Loaded {1:X} - DISCARDED", this, e.DocumentId));
                    return;
                }

                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Loaded {1:X} - Enter, Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
				// The matching service is asked first. The frame walk below covers a browser the
				// service does not know yet.
				HtmlBrowser browser = mHtmlMatchingService.GetBrowserById(e.DocumentId);

				if (browser == null)
				{
					// known cases:
					// sometimes document load/unloads occur before anything is traced
					//  - can even observe partially loaded documents with data

					var doc = Document;		// document for frame we think we're watching, maybe.
					if (doc != null)
					{
						// brute force tracing the entire frame tree and all documents in them
						foreach (HtmlFrameElement fe in doc.AllFrames)
						{
							// The first frame whose browser has the event's document id wins. Its
							// document is traced for diagnostics, and a tracing failure is
							// published without stopping the match.
							if (fe.FrameBrowser != null && fe.FrameBrowser.DocumentId == e.DocumentId)
							{
								browser = fe.FrameBrowser;
								Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Loading previously unknown frame {1:X}", this, e.DocumentId));
								try
								{
									browser.Document.TraceDocumentDetails();
								}
								catch (Exception ex)
								{
									Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Error tracing unknown frame {1:X}", this, e.DocumentId));
									Diagnostic.PublishException(ex);
								}
								break;
							}
						}
					}
				}

                if (browser != null)
                {
                    MatchDocument(browser, e.TimeStamp);
                }
                else
                {
                    // No browser was found, so the record removed by ShouldProcessLoadEvent is put
                    // back marked SKIPPED. That status is what ShouldMatchDuringRegistration looks
                    // for to retry the match later.
                    docLoadStatus.Status = LastLoadStatus.SKIPPED;
                    UpdateDocumentLoadStatus(e.DocumentId, docLoadStatus);

                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Skipping previously unknown frame {1:X}", this, e.DocumentId));
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while loading frame document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Loaded {1:X} - Exit", this, e.DocumentId));
            }
        }

        void OnFrameUnloadedEventHandler(object sender, InternetExplorerTranslatorDocumentEventArgs e)
        {
            try
            {
                // There is no mIgnore check. The notification pass mirrors document unloads. The
                // process-thread pass unloads the frame's own document by id, not the top-level
                // one.
                if (Process.InvokeRequired)
                {
                    //take care of a threading issue via sending this off to the correct thread so as not to block the notification thread 
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Resetting flag, Timestamp={2:hh:mm:ss.fff}.", this, e.DocumentId, e.TimeStamp));

                    DocumentLastLoad lastLoad;
                    if (ShouldIgnoreUnloadEvent(e.DocumentId, e.TimeStamp, out lastLoad))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - DISCARDING UNPROCESSED LOAD, {2:hh:mm:ss.fff} > {3:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp, lastLoad.Time));
                        return;
                    }

                    HtmlDocument doc = GetDocumentFromId(e.DocumentId);
                    if (doc != null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Flag reset. Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Unable to find document.", this, e.DocumentId));
                    }

                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Invoking dispose. Timestamp={2:hh:mm:ss.fff}", this, e.DocumentId, e.TimeStamp));
                    Process.BeginInvoke(new EventHandler<RaltaRix.Adapters.Web.InternetExplorerTranslatorDocumentEventArgs>(OnFrameUnloadedEventHandler), new object[] { sender, e });
                    return;
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while unloading, on appropriate thread, frame document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
                return;
            }
            
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Enter", this, e.DocumentId));
            try
            {
                HtmlDocument doc = GetDocumentFromId(e.DocumentId);
                // UnloadDocument handles a null lookup, and it discards the unload if the document
                // loaded at or after the timestamp.
                UnloadDocument(doc, e.TimeStamp);
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while unloading frame document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Frame Unloaded {1:X} - Exit", this, e.DocumentId));
            }
        }

        void OnElementChangedEventHandler(object sender, InternetExplorerTranslatorElementEventArgs e)
        {
            if (mIgnore)
            {
                // Ignore this browser
                return;
            }
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Element Changed {1:X}, [{2}, TimeStamp={3:hh:mm:ss.fff}]", this, e.DocumentId, e.ChangeType, e.TimeStamp));

            try
            {
                // Runs on whatever thread delivered the event, with no re-post. The change is only
                // recorded as pending on the document with its timestamp; nothing is matched here.
                // Disposed or unknown documents are skipped.
                HtmlDocument doc = GetDocumentFromId(e.DocumentId);
                if (doc != null && !doc.IsDisposed)
                {
                    // An unknown change type throws ArgumentException into the catch below.
                    HtmlDocumentPendingChangeType change = TranslateChangeType(e.ChangeType);

                    doc.HandleDocumentChange(change, e.TimeStamp);
                }
            }
            catch (Exception ex)
            {
                if (WebAdapter.IsIgnorableWebException(ex))
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : {1} occurred while unloading frame document {2:X}", this, ex.GetType().Name, e.DocumentId));
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
                }
                else if (Process != null)
                {
                    Process.RaiseException(ex);
                }
                else
                {
                    Diagnostic.PublishException(ex);
                }
            }
            finally
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : Element Changed {1:X} [{2}] - Exit. Timestamp={3:hh:mm:ss.fff}", this, e.DocumentId,  e.ChangeType, e.TimeStamp));
            }
        }

        /// <summary>
        /// Guards mDocumentLastLoadDictionary: the notification thread writes records, and the
        /// process thread reads and removes them. C# locks are re-entrant, so the helpers below can
        /// take the lock again while a caller holds it.
        /// </summary>
        readonly object mDocumentLastLoadLock = new object();

        /// <summary>
        /// One record per document id. It holds the timestamp of the latest load seen on the
        /// notification thread and, after a failed frame match, a SKIPPED status.
        /// </summary>
        Dictionary<uint, DocumentLastLoad> mDocumentLastLoadDictionary = new Dictionary<uint, DocumentLastLoad>(); // documentID (key), Document "context" info

        /// <summary>
        /// Returns true if the document of the respective ID appears to need a (possibly-first-time) matching event.
        /// </summary>
        /// <param name="documentId">DocumentID of document.</param>
        /// <param name="docLoadStatus">Status of document matching attempt.  Only updated when true is returned.</param>
        /// <returns>True if document deserves another look.</returns>
        /// <remarks>
        /// Note: Callers of this function must always follow by checking to ensure docLoadStatus isn't null before using it.
        /// </remarks> 
        public bool ShouldMatchDuringRegistration(uint documentId, out DocumentLastLoad docLoadStatus)
        {
            // Retries only ids whose last frame load was SKIPPED. DateTime.Now is used as the
            // timestamp, so the check passes whenever the record's time is not later than now. In
            // that case the record is removed and true is returned with docLoadStatus set. Every
            // other case returns false.
            lock (mDocumentLastLoadLock)
            {
                docLoadStatus = GetDocumentLoadStatus(documentId);
                if (docLoadStatus != null && docLoadStatus.Status == LastLoadStatus.SKIPPED) // Don't retry matching of documents we aren't interested in.
                {
                    return ShouldProcessLoadEvent(documentId, System.DateTime.Now, out docLoadStatus);
                }
                return false;
            }
        }

        DocumentLastLoad GetDocumentLoadStatus(uint documentId)
        {
            lock (mDocumentLastLoadLock)
            {
                DocumentLastLoad docLoadStatus = null;
                // A missing dictionary or an unknown id gives null, which callers treat as no
                // pending load.
                if (mDocumentLastLoadDictionary != null)
                {
                    mDocumentLastLoadDictionary.TryGetValue(documentId, out docLoadStatus);
                }
                return docLoadStatus;
            }
        }

        void UpdateDocumentLoadStatus(uint documentId, DocumentLastLoad docLoadStatus)
        {
            lock (mDocumentLastLoadLock)
            {
                // Replaces any record for the id. It is called from the frame-load path after
                // ShouldProcessLoadEvent removed the record.
                mDocumentLastLoadDictionary[documentId] = docLoadStatus;
            }
        }

        /// <summary>
        /// True when caller should ignore the unload notification for the document in question.  Essentially, the 
        /// ignore occurs when a new load number has been encountered for the page in question. 
        /// </summary>
        /// <param name="documentId">Id of the document being unloaded.</param>
        /// <param name="timestamp">Time of the 'DocumentUnloaded' event notification.</param>
        /// <param name="lastLoad">The last recorded load of the document, if any.</param>
        bool ShouldIgnoreUnloadEvent(uint documentId, DateTime timestamp, out DocumentLastLoad lastLoad)
        {
            // Uses exactly the load test. True means a record at or before the unload timestamp
            // existed and has been removed, and the caller then drops the unload. Example: with a
            // record at .400, an unload at .450 gives true; an unload at .350 gives false and the
            // record stays.
            return ShouldProcessLoadEvent(documentId, timestamp, out lastLoad);
        }

        bool ShouldProcessLoadEvent(uint documentId, DateTime timestamp, out DocumentLastLoad lastLoad)
        {
            lock (mDocumentLastLoadLock)
            {
                var result = false;
                lastLoad = GetDocumentLoadStatus(documentId);

                if (lastLoad != null)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : ProcessLastLoad {1:X} - Comparing LastLoad, LastLoad={2:hh:mm:ss.fff}, TimeStamp={3:hh:mm:ss.fff}", this, documentId, lastLoad.Time, timestamp));
                    // Example: with a record at .500, an event at .500 or later passes, removes
                    // the record and returns true. An event at .499 returns false and keeps the
                    // record, as does an id with no record.
                    if (timestamp >= lastLoad.Time)
                    {
                        mDocumentLastLoadDictionary.Remove(documentId);
                        result = true;
                    }
                }

                if (!result)
                {
                    // In this trace, a missing record is shown as DateTime.MaxValue.
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer({0}) : ProcessLastLoad {1:X} - NOT Discarding, LastLoad={2:hh:mm:ss.fff}, TimeStamp={3:hh:mm:ss.fff}", this, documentId, lastLoad == null ? DateTime.MaxValue : lastLoad.Time, timestamp));
                }

                return result;
            }
        }
        #endregion

        #region Support
        static HtmlDocumentPendingChangeType TranslateChangeType(InternetExplorerTranslatorElementChangeType translatorChangeType)
        {
            HtmlDocumentPendingChangeType pendingChange;
            switch (translatorChangeType)
            {
                case InternetExplorerTranslatorElementChangeType.ElementAdded:
                    pendingChange = HtmlDocumentPendingChangeType.ElementAdded;
                    break;
                case InternetExplorerTranslatorElementChangeType.ElementRemoved:
                    pendingChange = HtmlDocumentPendingChangeType.ElementRemoved;
                    break;
                case InternetExplorerTranslatorElementChangeType.ElementAddedOrRemoved:
                    // Combined flags, so both an addition and a removal are recorded as pending.
                    pendingChange = HtmlDocumentPendingChangeType.ElementAdded | HtmlDocumentPendingChangeType.ElementRemoved;
                    break;
                default:
                    throw new ArgumentException("Invalid change type value received from the IE Translator : " + translatorChangeType.ToString(), "translatorChangeType");
            }
            return pendingChange;
        }

        HtmlDocument GetDocumentFromId(uint documentId)
        {
            try
            {
                // The server's own id short-circuits to its top-level document via
                // DocumentWithoutReadyState; other ids go to the matching service. Disposed
                // targets and COM errors yield null, so callers just skip the notification.
                if (DocumentId == documentId)
                {
                    return DocumentWithoutReadyState;
                }
                else
                {
                    return mHtmlMatchingService.GetDocumentById(documentId);
                }
            }
            catch (System.ObjectDisposedException)
            {
                return null;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, String.Format("Couldn't retrieve document because of a COM error.  Ignoring notification.  Error: {0}", ex));
                return null;
            }
        }

        bool GetMessageData(ulong messageData, out uint documentId, out DateTime timeStamp, out System.IntPtr document)
        {
            // Reads an IeEventData structure from the shared-memory handle carried in the message.
            // It returns false with zeroed outputs when the handle is invalid or nothing is read.
            bool success = false;
            documentId = 0;
            timeStamp = DateTime.MinValue;
            document = IntPtr.Zero;

            IeEventData ieEventData = null;
            IntPtr sharedMemoryHandle = new System.IntPtr((long)messageData);
            if (sharedMemoryHandle != SharedMemory.INVALID_MEMORY)
            {
                // The SharedMemory wrapper, constructed with true, is disposed right after the
                // structure is read.
                using (SharedMemory sharedMemory = new SharedMemory(sharedMemoryHandle, true))
                {
                    ieEventData = (IeEventData)sharedMemory.ReadStructure(typeof(IeEventData));
                }
            }
            if (ieEventData == null)
            {
                Diagnostic.TraceError(TraceCategory.WEB, Adapter, null, String.Format("InternetExplorerServer.GetMessageData {0}: Error reading shared memory handle {1:X8}", this, messageData));
            }
            else
            {
                success = true;
                documentId = (uint)ieEventData.DocumentId;
                // The raw timestamp is taken as 100-nanosecond ticks added to the Unix epoch in
                // UTC. For example, a value of 10,000,000 gives one second past the epoch. The
                // ticks constructor leaves the result's Kind unspecified.
                timeStamp = new DateTime(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks + (long)ieEventData.TimeStamp);
                document = (IntPtr)ieEventData.Document;
            }

            return success;
        }
        #endregion

        #region Attributes
        const string CLASS_NAME = "InternetExplorerServer";
        /// <summary>
        /// Application id shared by RegisterParser in Initialize and by the check in
        /// InternalCustomIpcMessageReceived; the two must agree.
        /// </summary>
        const uint IE_TRANSLATOR_APPLICATION_ID = 1025;
        bool mIsDocumentRetrieved;
        /// <summary>
        /// Set by GetBrowser when the popup service answers, and never cleared. Once it is set,
        /// RetrieveDocument's normal mode always skips standalone document creation.
        /// </summary>
        bool mIsPopup;
        /// <summary>
        /// Top-level browser target, disposed by this server in Dispose.
        /// </summary>
        HtmlBrowser mBrowser;
        /// <summary>
        /// Standalone document used when there is no browser. It is cleared by OnDocumentDisposed
        /// and on retrieval failure.
        /// </summary>
        HtmlDocument mDocument;
        InternetExplorerTranslatorEvents mEventsObject;
        IHtmlMatchingService mHtmlMatchingService;
        /// <summary>
        /// Set by the Parent setter; a non-null value means this server is embedded.
        /// </summary>
        InternetExplorerServer mParentInternetExplorerServer;
        HtmlObjectElement mEmbeddedBrowserHostObject;

        /// <summary>
        /// Flag set to signal that this Internet Explorer Server should be ignored.  This is 
        /// usually due to some driving user configuration, where hidden, embedded browsers in 
        /// Med-hi web applications (like Yahoo News) should be ignored because they do not contain 
        /// the desired content. 
        /// </summary>
        bool mIgnore;

        /// <summary>
        /// Window class name of the hidden parent. NotifyReparent skips it, and
        /// HandleIeServerIfHidden reacts to it.
        /// </summary>
        const string HIDDEN_IE_SERVER_CLASSNAME = "Internet Explorer_Hidden";
        /// <summary>
        /// Created in Initialize and disposed in Dispose. Its lifetime also bounds when
        /// EventsObject can be created.
        /// </summary>
        InternetExplorerServerIpcMessageQueue mIpcMessageQueue;
        #endregion

        /// <summary>
        /// Commands carried in the custom message's LParam. OnCustomMessageReceived decides which
        /// of them gets a special answer.
        /// </summary>
        private enum InternetExplorerServerMessage
        {
            DEFAULT = 0,
            REQUEST_EVENTS_OBJECT = 1,
            REQUEST_OPEN_EXTERNAL_LINKS_IN_NEW_PROCESS = 2
        }
    }
}
