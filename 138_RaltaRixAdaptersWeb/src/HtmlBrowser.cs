using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The Internet Explorer browser (a top-level window or a frame) that shows an <see cref="HtmlDocument"/>:
	/// drives IE's IWebBrowser2 and hands on the events IE raises about its navigation.
	/// </summary>
	[ToolboxItem(false)]
	public class HtmlBrowser : Target
	{
		static readonly object CanGoBackChangedEvent = new object();
		static readonly object CanGoForwardChangedEvent = new object();
		static readonly object DocumentCompletedEvent = new object();
		static readonly object DocumentTitleChangedEvent = new object();
		static readonly object EncryptionLevelChangedEvent = new object();
		static readonly object FileDownloadEvent = new object();
		static readonly object NavigatedEvent = new object();
		static readonly object NavigatingEvent = new object();
		static readonly object NavigationErrorEvent = new object();
		static readonly object NewWindowEvent = new object();
		static readonly object ProgressChangedEvent = new object();
		static readonly object StatusTextChangedEvent = new object();

		private IWindowsAdapter mAdapter;
		private InternetExplorerServer mServer;
		private SHDocVw.IWebBrowser2 mWebBrowser;
		private HtmlFrameElement mFrameElement;
		private HtmlDocument mDocument;
		private DocumentLoadedType mLoadedType = DocumentLoadedType.None;
		private bool mCanGoBack;
		private bool mCanGoForward;
		private EncryptionLevel mEncryptionLevel = EncryptionLevel.Unknown;
		private bool mIsQuitting;
		private bool mIsDisposed;

		/// <summary>
		/// Initializes the browser over IE's browser object; <paramref name="frameElement"/> is the frame that
		/// holds it, or null for a top-level browser.
		/// </summary>
		public virtual void Initialize(IWindowsAdapter adapter, InternetExplorerServer server, SHDocVw.IWebBrowser2 browser, HtmlFrameElement frameElement)
		{
			if (adapter == null)
				throw new ArgumentNullException("adapter");
			if (server == null)
				throw new ArgumentNullException("server");
			if (browser == null)
				throw new ArgumentNullException("browser");

			mAdapter = adapter;
			mServer = server;
			mWebBrowser = browser;
			mFrameElement = frameElement;
			PreviousVisibleValue = true;

			var events = browser as SHDocVw.DWebBrowserEvents2_Event;
			if (events != null)
			{
				events.BeforeNavigate2 += OnBeforeNavigate2;
				events.NavigateComplete2 += OnNavigateComplete2;
				events.DocumentComplete += OnDocumentComplete;
				events.NavigateError += OnNavigateError;
				events.NewWindow2 += OnNewWindow2;
				events.FileDownload += OnFileDownload;
				events.ProgressChange += OnProgressChange;
				events.StatusTextChange += OnStatusTextChange;
				events.TitleChange += OnTitleChange;
				events.CommandStateChange += OnCommandStateChange;
				events.SetSecureLockIcon += OnSetSecureLockIcon;
			}
			OnInitialized(EventArgs.Empty);
		}

		#region Events
		public event EventHandler CanGoBackChanged { add { Events.AddHandler(CanGoBackChangedEvent, value); } remove { Events.RemoveHandler(CanGoBackChangedEvent, value); } }
		public event EventHandler CanGoForwardChanged { add { Events.AddHandler(CanGoForwardChangedEvent, value); } remove { Events.RemoveHandler(CanGoForwardChangedEvent, value); } }
		public event DocumentCompletedEventHandler DocumentCompleted { add { Events.AddHandler(DocumentCompletedEvent, value); } remove { Events.RemoveHandler(DocumentCompletedEvent, value); } }
		public event EventHandler DocumentTitleChanged { add { Events.AddHandler(DocumentTitleChangedEvent, value); } remove { Events.RemoveHandler(DocumentTitleChangedEvent, value); } }
		public event EventHandler EncryptionLevelChanged { add { Events.AddHandler(EncryptionLevelChangedEvent, value); } remove { Events.RemoveHandler(EncryptionLevelChangedEvent, value); } }
		public event CancelEventHandler FileDownload { add { Events.AddHandler(FileDownloadEvent, value); } remove { Events.RemoveHandler(FileDownloadEvent, value); } }
		public event NavigatedEventHandler Navigated { add { Events.AddHandler(NavigatedEvent, value); } remove { Events.RemoveHandler(NavigatedEvent, value); } }
		public event NavigatingEventHandler Navigating { add { Events.AddHandler(NavigatingEvent, value); } remove { Events.RemoveHandler(NavigatingEvent, value); } }
		public event NavigationErrorEventHandler NavigationError { add { Events.AddHandler(NavigationErrorEvent, value); } remove { Events.RemoveHandler(NavigationErrorEvent, value); } }
		public event CancelEventHandler NewWindow { add { Events.AddHandler(NewWindowEvent, value); } remove { Events.RemoveHandler(NewWindowEvent, value); } }
		public event ProgressChangedEventHandler ProgressChanged { add { Events.AddHandler(ProgressChangedEvent, value); } remove { Events.RemoveHandler(ProgressChangedEvent, value); } }
		public event EventHandler StatusTextChanged { add { Events.AddHandler(StatusTextChangedEvent, value); } remove { Events.RemoveHandler(StatusTextChangedEvent, value); } }
		#endregion

		#region Properties
		public override ITarget ParentTarget
		{
			get { return mFrameElement != null ? (ITarget)mFrameElement : mServer; }
		}

		public override bool IsDisposed
		{
			get { return mIsDisposed; }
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

		[Browsable(false)]
		public IWindowsAdapter Adapter
		{
			get { return mAdapter; }
		}

		[Browsable(false)]
		public InternetExplorerServer InternetExplorerServer
		{
			get { return mServer; }
		}

		[Browsable(false)]
		public IWindowsProcess Process
		{
			get { return mServer.Process; }
		}

		/// <summary>The frame element that holds this browser; null for a top-level browser.</summary>
		[Browsable(false)]
		public HtmlFrameElement FrameElement
		{
			get { return mFrameElement; }
		}

		[Browsable(false)]
		public bool IsFrame
		{
			get { return mFrameElement != null; }
		}

		/// <summary>A frame browser is visible when its frame element is; a top-level one when IE's window is.</summary>
		[Browsable(false)]
		public bool Visible
		{
			get { return IsFrame ? mFrameElement.Visible : mWebBrowser.Visible; }
		}

		/// <summary>The visibility last seen by the frameset, to tell when a frame is shown or hidden.</summary>
		[Browsable(false)]
		public bool PreviousVisibleValue { get; set; }

		/// <summary>True once <see cref="Close"/> has asked IE to quit.</summary>
		[Browsable(false)]
		public bool IsQuitting
		{
			get { return mIsQuitting; }
		}

		/// <summary>The document of this browser, once IE has it at least interactive; else null.</summary>
		[Browsable(false)]
		public HtmlDocument Document
		{
			get { return ReadyState >= ReadyState.Interactive ? GetDocument() : null; }
		}

		/// <summary>The document of this browser whatever IE's ready state.</summary>
		[Browsable(false)]
		public HtmlDocument DocumentWithoutReadyState
		{
			get { return GetDocument(); }
		}

		/// <summary>The translator's id of the document shown; 0 when there is none.</summary>
		[Browsable(false)]
		public uint DocumentId
		{
			get
			{
				if (mDocument != null && !mDocument.IsDisposed)
					return mDocument.DocumentId;
				object nativeDocument = mWebBrowser.Document;
				return nativeDocument == null ? 0 : InternetExplorerTranslatorDocumentHelper.GetDocumentId(nativeDocument);
			}
		}

		/// <summary>This browser's document and the documents of all the frames within it.</summary>
		[Browsable(false)]
		public IEnumerable<HtmlDocument> AllDocuments
		{
			get
			{
				HtmlDocument document = Document;
				if (document == null)
					yield break;
				yield return document;
				foreach (HtmlFrameElement frame in document.AllFrames)
				{
					HtmlDocument frameDocument = frame.FrameBrowser == null ? null : frame.FrameBrowser.Document;
					if (frameDocument != null)
						yield return frameDocument;
				}
			}
		}

		/// <summary>How far the document has loaded; passed on to the document when it stands.</summary>
		[Browsable(false)]
		public DocumentLoadedType LoadedType
		{
			get { return mDocument != null ? mDocument.LoadedType : mLoadedType; }
			set
			{
				mLoadedType = value;
				if (mDocument != null && !mDocument.IsDisposed)
					mDocument.LoadedType = value;
			}
		}

		public bool AddressBarVisible
		{
			get { return mWebBrowser.AddressBar; }
			set { mWebBrowser.AddressBar = value; }
		}

		public bool MenuBarVisible
		{
			get { return mWebBrowser.MenuBar; }
			set { mWebBrowser.MenuBar = value; }
		}

		public bool ToolBarVisible
		{
			get { return mWebBrowser.ToolBar != 0; }
			set { mWebBrowser.ToolBar = value ? 1 : 0; }
		}

		public bool CanGoBack
		{
			get { return mCanGoBack; }
		}

		public bool CanGoForward
		{
			get { return mCanGoForward; }
		}

		public string DocumentTitle
		{
			get { return mWebBrowser.LocationName; }
		}

		public EncryptionLevel EncryptionLevel
		{
			get { return mEncryptionLevel; }
		}

		public bool IsBusy
		{
			get { return mWebBrowser.Busy; }
		}

		/// <summary>
		/// False while a designer works on the page (highlighting, clicking): navigations are then cancelled.
		/// </summary>
		public bool AllowNavigation { get; set; } = true;

		public bool IsOffline
		{
			get { return mWebBrowser.Offline; }
		}

		public ReadyState ReadyState
		{
			get { return (ReadyState)(int)mWebBrowser.ReadyState; }
		}

		public string StatusText
		{
			get { return mWebBrowser.StatusText; }
		}

		public bool SuppressScriptErrors
		{
			get { return mWebBrowser.Silent; }
			set { mWebBrowser.Silent = value; }
		}

		/// <summary>The url of the page shown; setting it navigates there.</summary>
		public Uri Url
		{
			get
			{
				string location = mWebBrowser.LocationURL;
				Uri url;
				return string.IsNullOrEmpty(location) || !Uri.TryCreate(location, UriKind.Absolute, out url) ? null : url;
			}
			set { Navigate(value); }
		}
		#endregion

		#region Methods
		/// <summary>Closes the browser: IE quits.</summary>
		public void Close()
		{
			mIsQuitting = true;
			mWebBrowser.Quit();
		}

		public bool GoBack()
		{
			if (!mCanGoBack)
				return false;
			mWebBrowser.GoBack();
			return true;
		}

		public bool GoForward()
		{
			if (!mCanGoForward)
				return false;
			mWebBrowser.GoForward();
			return true;
		}

		public void GoHome()
		{
			mWebBrowser.GoHome();
		}

		public void GoSearch()
		{
			mWebBrowser.GoSearch();
		}

		/// <summary>Navigates to a url taken relative to the page shown; false when the two make no url.</summary>
		public bool RelativeNavigate(string urlString)
		{
			Uri url;
			return Uri.TryCreate(urlString, UriKind.RelativeOrAbsolute, out url) && RelativeNavigate(url);
		}

		public bool RelativeNavigate(Uri url)
		{
			if (url == null)
				return false;
			Uri baseUrl = Url;
			Uri target;
			if (url.IsAbsoluteUri)
				target = url;
			else if (baseUrl == null || !Uri.TryCreate(baseUrl, url, out target))
				return false;
			Navigate(target);
			return true;
		}

		public void Navigate(string urlString)
		{
			Navigate(urlString, 0, null);
		}

		public void Navigate(Uri url)
		{
			Navigate(url == null ? "about:blank" : url.ToString());
		}

		public void Navigate(string urlString, bool newWindow)
		{
			Navigate(urlString, newWindow ? (int)SHDocVw.BrowserNavConstants.navOpenInNewWindow : 0, null);
		}

		public void Navigate(Uri url, bool newWindow)
		{
			Navigate(url == null ? "about:blank" : url.ToString(), newWindow);
		}

		public void Navigate(string urlString, NavigateOption option)
		{
			int flags = 0;
			switch (option)
			{
				case NavigateOption.NewWindow: flags = (int)SHDocVw.BrowserNavConstants.navOpenInNewWindow; break;
				case NavigateOption.NewTab: flags = (int)SHDocVw.BrowserNavConstants.navOpenInNewTab; break;
				case NavigateOption.NewBackgroundTab: flags = (int)SHDocVw.BrowserNavConstants.navOpenInBackgroundTab; break;
			}
			Navigate(urlString, flags, null);
		}

		/// <summary>Navigates the named frame (or window) to the url.</summary>
		public void Navigate(string urlString, string frame)
		{
			Navigate(urlString, 0, frame);
		}

		private void Navigate(string urlString, int flags, string frame)
		{
			object flagsArg = flags;
			object frameArg = frame;
			object postData = null;
			object headers = null;
			mWebBrowser.Navigate(urlString, ref flagsArg, ref frameArg, ref postData, ref headers);
		}

		public void Refresh()
		{
			mWebBrowser.Refresh();
		}

		public void Refresh(RefreshOption opt)
		{
			object level = (int)opt;
			mWebBrowser.Refresh2(ref level);
		}

		public void Stop()
		{
			mWebBrowser.Stop();
		}

		public void Print()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_DONTPROMPTUSER, null);
		}

		public void ShowPageSetupDialog()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PAGESETUP, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, null);
		}

		public void ShowPrintDialog()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, null);
		}

		/// <summary>Shows the print dialog with the page header and footer given.</summary>
		public void ShowPrintDialog(string header, string footer)
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINT, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, new object[] { header, footer });
		}

		public void ShowPrintPreviewDialog()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PRINTPREVIEW, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, null);
		}

		public void ShowPropertiesDialog()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_PROPERTIES, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, null);
		}

		public void ShowSaveAsDialog()
		{
			ExecWB(SHDocVw.OLECMDID.OLECMDID_SAVEAS, SHDocVw.OLECMDEXECOPT.OLECMDEXECOPT_PROMPTUSER, null);
		}

		private void ExecWB(SHDocVw.OLECMDID command, SHDocVw.OLECMDEXECOPT option, object input)
		{
			object output = null;
			mWebBrowser.ExecWB(command, option, ref input, ref output);
		}

		/// <summary>Unloads the document shown: it is disposed, and the next read makes a new one.</summary>
		public void UnloadDocument()
		{
			HtmlDocument document = mDocument;
			mDocument = null;
			if (document != null && !document.IsDisposed)
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("HtmlBrowser.UnloadDocument - Unloading document {0:X}", document.DocumentId));
				document.Disposed -= OnDocumentDisposed;
				document.Dispose();
			}
		}

		/// <summary>A frame of a frameset became hidden: its document is unloaded until it shows again.</summary>
		public void OnFrameHidden()
		{
			UnloadDocument();
		}

		/// <summary>A frame of a frameset became visible: the matching service matches it again.</summary>
		public void OnFrameShown()
		{
			var service = mServer.Site == null ? null : mServer.Site.GetService(typeof(IHtmlMatchingService)) as IHtmlMatchingService;
			if (service != null)
				service.MatchBrowser(this);
		}

		/// <summary>
		/// Finds the object element of this browser's documents that hosts the embedded browser of
		/// <paramref name="server"/>, and hands it to the server.
		/// </summary>
		public void ResolveEmbeddedBrowsersToHtmlObject(InternetExplorerServer server)
		{
			foreach (HtmlDocument document in AllDocuments)
			{
				foreach (HtmlElement element in document.GetElementsByTagName("object"))
				{
					var objectElement = element as HtmlObjectElement;
					if (objectElement == null || !objectElement.IsEmbeddedBrowser)
						continue;
					IWindow window = objectElement.FindObjectWindow();
					if (window != null && (window.Handle == server.Handle || WindowHelper.GetParent(server.Handle) == window.Handle))
					{
						server.EmbeddedBrowserHostObject = objectElement;
						return;
					}
				}
			}
		}

		private HtmlDocument GetDocument()
		{
			if (mIsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			if (mDocument != null && !mDocument.IsDisposed)
				return mDocument;

			object nativeDocument = mWebBrowser.Document;
			if (!(nativeDocument is mshtml.IHTMLDocument2))
				return null;

			var document = (HtmlDocument)TargetContainer.CreateTarget(typeof(HtmlDocument));
			document.Initialize(mAdapter, Process, mServer, this, null, nativeDocument);
			if (mLoadedType != DocumentLoadedType.None)
				document.LoadedType = mLoadedType;
			document.Disposed += OnDocumentDisposed;
			mDocument = document;
			document.SignalInitialized();
			return document;
		}

		private void OnDocumentDisposed(object sender, EventArgs e)
		{
			if (ReferenceEquals(sender, mDocument))
				mDocument = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !mIsDisposed)
			{
				var events = mWebBrowser as SHDocVw.DWebBrowserEvents2_Event;
				if (events != null)
				{
					events.BeforeNavigate2 -= OnBeforeNavigate2;
					events.NavigateComplete2 -= OnNavigateComplete2;
					events.DocumentComplete -= OnDocumentComplete;
					events.NavigateError -= OnNavigateError;
					events.NewWindow2 -= OnNewWindow2;
					events.FileDownload -= OnFileDownload;
					events.ProgressChange -= OnProgressChange;
					events.StatusTextChange -= OnStatusTextChange;
					events.TitleChange -= OnTitleChange;
					events.CommandStateChange -= OnCommandStateChange;
					events.SetSecureLockIcon -= OnSetSecureLockIcon;
				}
				UnloadDocument();
				mIsDisposed = true;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region IE's events
		private static Uri ToUri(object url)
		{
			Uri uri;
			return url != null && Uri.TryCreate(url.ToString(), UriKind.RelativeOrAbsolute, out uri) ? uri : null;
		}

		private void Raise(object key, object args)
		{
			Delegate handler = Events[key];
			if (handler != null)
				handler.DynamicInvoke(this, args);
		}

		private void OnBeforeNavigate2(object pDisp, ref object url, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel)
		{
			var args = new NavigatingEventArgs(ToUri(url), targetFrameName as string);
			Raise(NavigatingEvent, args);
			cancel = args.Cancel || !AllowNavigation;
		}

		private void OnNavigateComplete2(object pDisp, ref object url)
		{
			Raise(NavigatedEvent, new NavigatedEventArgs(ToUri(url)));
		}

		private void OnDocumentComplete(object pDisp, ref object url)
		{
			Raise(DocumentCompletedEvent, new DocumentCompletedEventArgs(ToUri(url)));
		}

		private void OnNavigateError(object pDisp, ref object url, ref object frame, ref object statusCode, ref bool cancel)
		{
			var args = new NavigationErrorEventArgs(ToUri(url), frame as string, statusCode is int ? (int)statusCode : 0);
			Raise(NavigationErrorEvent, args);
			cancel = args.Cancel;
		}

		private void OnNewWindow2(ref object ppDisp, ref bool cancel)
		{
			var args = new CancelEventArgs(cancel);
			Raise(NewWindowEvent, args);
			cancel = args.Cancel;
		}

		private void OnFileDownload(bool activeDocument, ref bool cancel)
		{
			var args = new CancelEventArgs(cancel);
			Raise(FileDownloadEvent, args);
			cancel = args.Cancel;
		}

		private void OnProgressChange(int progress, int progressMax)
		{
			int percent = progressMax <= 0 || progress < 0 ? 100 : (int)Math.Min(100L, progress * 100L / progressMax);
			Raise(ProgressChangedEvent, new ProgressChangedEventArgs(percent, null));
		}

		private void OnStatusTextChange(string text)
		{
			Raise(StatusTextChangedEvent, EventArgs.Empty);
		}

		private void OnTitleChange(string text)
		{
			Raise(DocumentTitleChangedEvent, EventArgs.Empty);
		}

		/// <summary>IE tells whether back and forward can be taken; the change is raised once a state flips.</summary>
		private void OnCommandStateChange(int command, bool enable)
		{
			if (command == (int)SHDocVw.CommandStateChangeConstants.CSC_NAVIGATEBACK && mCanGoBack != enable)
			{
				mCanGoBack = enable;
				Raise(CanGoBackChangedEvent, EventArgs.Empty);
			}
			else if (command == (int)SHDocVw.CommandStateChangeConstants.CSC_NAVIGATEFORWARD && mCanGoForward != enable)
			{
				mCanGoForward = enable;
				Raise(CanGoForwardChangedEvent, EventArgs.Empty);
			}
		}

		private void OnSetSecureLockIcon(int secureLockIcon)
		{
			var level = Enum.IsDefined(typeof(EncryptionLevel), secureLockIcon) ? (EncryptionLevel)secureLockIcon : EncryptionLevel.Unknown;
			if (level != mEncryptionLevel)
			{
				mEncryptionLevel = level;
				Raise(EncryptionLevelChangedEvent, EventArgs.Empty);
			}
		}
		#endregion
	}
}
