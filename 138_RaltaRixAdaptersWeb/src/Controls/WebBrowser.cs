using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Web.Design;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Encapsulates access to a web browser.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	[ToolboxBitmap(typeof(WebBrowser),"WebBrowser.bmp")]
	public class WebBrowser : MatchControl
	{
		//events:
		[EventName("CanGoBackChanged")]
		protected static readonly object CanGoBackChangedEvent = new object();
		
		[EventName("CanGoForwardChanged")]
		protected static readonly object CanGoForwardChangedEvent = new object();
		
		[EventName("DocumentCompleted")]
		protected static readonly object DocumentCompletedEvent = new object();
		
		[EventName("DocumentTitleChanged")]
		protected static readonly object DocumentTitleChangedEvent = new object();
		
		[EventName("EncryptionLevelChanged")]
		protected static readonly object EncryptionLevelChangedEvent = new object();
		
		[EventName("FileDownload")]
		protected static readonly object FileDownloadEvent = new object();
		
		[EventName("Navigated")]
		protected static readonly object NavigatedEvent = new object();
		
		[EventName("Navigating")]
		protected static readonly object NavigatingEvent = new object();
		
		[EventName("NavigationError")]
		protected static readonly object NavigationErrorEvent = new object();
		
		[EventName("NewWindow")]
		protected static readonly object NewWindowEvent = new object();
		
		[EventName("ProgressChanged")]
		protected static readonly object ProgressChangedEvent = new object();
		
		[EventName("StatusTextChanged")]
		protected static readonly object StatusTextChangedEvent = new object();
		
		/// <summary>
		/// Occurs when the value of the <see cref="CanGoBack"/> property changes.
		/// </summary>
		[ExpeditorPropertyDefinition("CanGoBack", ValueSource.Property, "CanGoBack", ValueSetTechnique.None, "")]
		public event EventHandler CanGoBackChanged
		{
			add
			{
				// Handlers are stored under the static key object. OnCanGoBackChanged raises them
				// using the same key.
				AddEventHandler(WebBrowser.CanGoBackChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.CanGoBackChangedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when the value of the <see cref="CanGoForward"/> property changes.
		/// </summary>
		[ExpeditorPropertyDefinition("CanGoForward", ValueSource.Property, "CanGoForward", ValueSetTechnique.None, "")]
		public event EventHandler CanGoForwardChanged
		{
			add
			{
				AddEventHandler(WebBrowser.CanGoForwardChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.CanGoForwardChangedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when a document being navigated to in a <see cref="WebBrowser"/> reaches its readystate of "Completed".
		/// </summary>
		[ExpeditorPropertyDefinition("DocumentComplete", ValueSource.Property, "Url.AbsoluteUri", ValueSetTechnique.None, "")]
		public event DocumentCompletedEventHandler DocumentCompleted
		{
			add
			{
				AddEventHandler(WebBrowser.DocumentCompletedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.DocumentCompletedEvent,value);
			}
		}
		
		/// <summary>
		/// Raised when the title of the document changes. 
		/// </summary>
		[ExpeditorPropertyDefinition("DocumentTitleChange", ValueSource.Property, "DocumentTitle", ValueSetTechnique.None, "")]
		public event EventHandler DocumentTitleChanged
		{
			add
			{
				AddEventHandler(WebBrowser.DocumentTitleChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.DocumentTitleChangedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when the value of the <see cref="EncryptionLevel"/> property changes.
		/// </summary>
		[ExpeditorPropertyDefinition("EncryptionLevelChange", ValueSource.Property, "EncryptionLevel", ValueSetTechnique.None, "")]
		public event EventHandler EncryptionLevelChanged
		{
			add
			{
				AddEventHandler(WebBrowser.EncryptionLevelChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.EncryptionLevelChangedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs the application host receives a file.
		/// </summary>
		[ExpeditorPropertyDefinition("FileDownload")]
		public event System.ComponentModel.CancelEventHandler FileDownload
		{
			add
			{
				AddEventHandler(WebBrowser.FileDownloadEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.FileDownloadEvent,value);
			}
		}
		
		
		/// <summary>
		/// Occurs when the web browser navigates to a new web page.
		/// </summary>
		[ExpeditorPropertyDefinition("Navigate", ValueSource.Property, "Url.AbsoluteUri", ValueSetTechnique.Method, "Navigate")]
		public event NavigatedEventHandler Navigated
		{
			add
			{
				AddEventHandler(WebBrowser.NavigatedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.NavigatedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when a navigation operation is being conducted.
		/// </summary>
		public event NavigatingEventHandler Navigating
		{
			add
			{
				AddEventHandler(WebBrowser.NavigatingEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.NavigatingEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when an asynchronous navigation is stopped because some error occurs.
		/// </summary>
		[ExpeditorPropertyDefinition("NavigateError", ValueSource.Property, "CurrentProgress", ValueSetTechnique.None, "")]
		public event NavigationErrorEventHandler NavigationError
		{
			add
			{
				AddEventHandler(WebBrowser.NavigationErrorEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.NavigationErrorEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when a new browser window is about to be created.
		/// </summary>
		[ExpeditorPropertyDefinition("NewWindow")]
		public event System.ComponentModel.CancelEventHandler NewWindow
		{
			add
			{
				AddEventHandler(WebBrowser.NewWindowEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.NewWindowEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when a  URL is downloaded to a <see cref="WebBrowser"/>.
		/// </summary>
		[ExpeditorPropertyDefinition("ProgressChange", ValueSource.Property, "CurrentProgress", ValueSetTechnique.None, "")]
		public event ProgressChangedEventHandler ProgressChanged
		{
			add
			{
				AddEventHandler(WebBrowser.ProgressChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.ProgressChangedEvent,value);
			}
		}
		
		/// <summary>
		/// Occurs when a document property changes.
		/// </summary>
		[ExpeditorPropertyDefinition("StatusTextChange", ValueSource.Property, "StatusText", ValueSetTechnique.None, "")]
		public event EventHandler StatusTextChanged
		{
			add
			{
				AddEventHandler(WebBrowser.StatusTextChangedEvent,value);
			}
			remove
			{
				RemoveEventHandler(WebBrowser.StatusTextChangedEvent,value);
			}
		}
		
		//members:
		private const		int NAVIGATION_TIMEOUT = 30000;

		/// <summary>
		/// The field starts at NAVIGATION_TIMEOUT, 30000, which equals the DefaultValue on
		/// NavigationTimeout. The designer therefore serializes the property only after it is
		/// changed.
		/// </summary>
		private				int mNavigationTimeout = NAVIGATION_TIMEOUT;	
		
		private				bool mIsBrowserAttached = false;
		
		/// <summary>
		/// This field is null until the first call that has to be marshalled to the browser's
		/// process thread.
		/// </summary>
		private				RematchChildrenDelegate	mRematchChildrenDelegate = null;
		
		private				MethodInvoker			mRematchDelegate = null;

		/// <summary>
		/// The signature matches RematchChildren(bool), so that method can be queued through
		/// BeginInvoke with its flag.
		/// </summary>
		private delegate void RematchChildrenDelegate(bool detach);
				
		//operations:

		/// <summary>
		/// This function attempts to re-match this control.  If control is
		/// currently matched, it will become detached.
		/// </summary>
		[Description("Attempts to re-match this control.  If the control is currently matched, it will be detached before attempting to rematch.")]
		public override void Rematch()
		{
			try
			{
				// When called off the browser's process thread, the call is queued with
				// BeginInvoke and this method returns at once, before any rematch has happened.
				// The queued call re-enters Rematch on the right thread, finds InvokeRequired
				// false and reaches base.Rematch, still inside this try/catch.
				if ((HtmlBrowser != null) && HtmlBrowser.Process.InvokeRequired)
				{//Marshal to UI sync if we're not on it:
					if (mRematchDelegate == null)
					{
						// The delegate is built on the first marshalled call and reused after
						// that, so repeated rematches do not allocate a new one each time.
						mRematchDelegate = new MethodInvoker(Rematch);
					}
					HtmlBrowser.Process.BeginInvoke(mRematchDelegate, null);
					return;
				}
			
				base.Rematch();
			}
			catch (System.Exception exc)
			{
				// Only exceptions that WebAdapter classes as ignorable are traced: a warning with
				// the type name, plus the full text at verbose level. Everything else is rethrown
				// with "throw;", which keeps the original stack trace.
				if (WebAdapter.IsIgnorableWebException(exc))
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, string.Format("WebBrowser.Rematch : {0} occurred for web control '{1}'", exc.GetType().Name, Name));
					Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, exc.ToString());
				}
				else
				{
					// Exceptions that are not ignorable reach the caller of Rematch. For a queued
					// call, that caller is the browser's process thread.
					throw;
				}
			}
		}

		
		/// <summary>
		/// Attempts to re-match the children of this control.
		/// </summary>
		/// <remarks>Need to marshal taking on to the correct UI thread for the sub controls</remarks>
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[Description("Attempts to re-match the children of this control.")]
		public override void RematchChildren( bool detach )
		{
			try
			{				
				// VerifyBrowser can block for the wait in WaitForBrowserCreate. It throws
				// ControlNotCreatedException when no browser appears, and that exception goes
				// through the same ignorable check in the catch below.
				HtmlBrowser browser = VerifyBrowser();
				
				if (browser != null)
				{
					if (browser.Process.InvokeRequired)
					{//Marshal to UI sync if we're not on it:
						if (mRematchChildrenDelegate == null)
						{
							mRematchChildrenDelegate = new RematchChildrenDelegate(RematchChildren);
						}
						// The detach flag is boxed into the argument array, so the queued call
						// runs again with the same value on the browser's process thread.
						browser.Process.BeginInvoke(mRematchChildrenDelegate, new object[] {detach});
						return;
					}
					
					// With no document loaded, nothing is rematched and nothing is thrown. Even
					// base.RematchChildren is skipped.
					HtmlDocument document = browser.Document;
					if (document != null)
					{
						// The document's elements are unloaded before base.RematchChildren, so the
						// children are matched against freshly read elements rather than ones left
						// over from the earlier match.
						if (detach == true)
						{
							document.UnloadElements();
						}
						base.RematchChildren(detach);
					}
				}
			}
			catch (System.Exception exc)
			{
				if (WebAdapter.IsIgnorableWebException(exc))
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, string.Format("WebBrowser.RematchChildren : {0} occurred for web control '{1}'", exc.GetType().Name, Name));
					Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, exc.ToString());
				}
				else
				{
					// Exceptions that are not ignorable propagate. For a queued call, they surface
					// on the browser's process thread, not on the original caller.
					throw;
				}
			}
		}

		/// <summary>
		/// Returns the type of target this control can be attached to.
		/// </summary>
		/// <returns>The <see cref="InternetExplorerServer"/> type.</returns>
		protected override Type GetAllowedTargetType()
		{
			// AttachTarget and the InternetExplorerServer property depend on Target being of this
			// type.
			return typeof(InternetExplorerServer);
		}
		
		/// <summary>
		/// Gets or sets the maximum time to wait for a web page to unload after navigating away from it.
		/// </summary>
		[Browsable(true)]
		[MemberVisibility(MemberVisibilityLevel.Developer)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[Description("Specifies the maximum amount of time to wait for a web page to unload after navigating away from it.")]
		[DefaultValue(NAVIGATION_TIMEOUT)]
		public int NavigationTimeout
		{
			get
			{
				return mNavigationTimeout;
			}
			set
			{
				// Any int is stored as given. Zero and negative values are not checked.
				mNavigationTimeout = value;
			}
		}

		/// <summary>Returns the <see cref="InternetExplorerServer"/> in this instance.</summary>
		/// <returns><see cref="InternetExplorerServer"/></returns>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Developer)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		protected InternetExplorerServer InternetExplorerServer
		{
			get 
			{ 
				// The result is null when there is no target, or when the target is not an
				// InternetExplorerServer.
				return Target as InternetExplorerServer;
			}
		}

		/// <summary>Returns the web browser in this instance.</summary>
		/// <returns></returns>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Developer)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets the web browser attached to the control.")]
		protected HtmlBrowser HtmlBrowser
		{
			get 
			{ 
				// A null server gives a null browser, which the callers treat as "not created
				// yet".
				if (InternetExplorerServer == null)
				{
					return null;
				}
				else
				{
					return InternetExplorerServer.Browser; 
				}
			}
		}

		/// <summary>
		/// Returns true if the browser has a navigation history from which to navigate back. Otherwise, false.
		/// </summary>
		/// <returns><see langword="true"/> if the browser has a navigation history from which to navigate back. Otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Indicates whether the GoBack method can be call to navigate back in the browser history")]
		public bool CanGoBack
		{
			get
			{
				// The return value is discarded. The call is made for its wait and its exception,
				// and HtmlBrowser is then read again.
				VerifyBrowser();
				return HtmlBrowser.CanGoBack;
			}
		}

		/// <summary>
		/// Retrieves a value indicating whether there is a forward item in the history list to navigate to.
		/// </summary>
		/// <returns><see langword="true"/> if the browser has a navigation history from which to navigate forward. Otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Indicates whether the GoForward method can be call to navigate forward in the browser history.")]
		public bool CanGoForward
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.CanGoForward;
			}
		}

		/// <summary>
		/// Gets the title of the current document.
		/// </summary>
		/// <returns>The title of the document, or <see cref="F:System.String.Empty"/> if there is no current document, the current document has no title, or the browser has not yet navigated to any document.</returns>
		/// <remarks> Title of the HTML document read by Microsoft's COM interfaces. Do not use this property with XML documents.</remarks>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Title of the document")]
		public string DocumentTitle
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.DocumentTitle;
			}
		}
		
		/// <summary>
		/// Gets the current encryption level.
		/// </summary>
		/// <returns>The <see cref="EncryptionLevel"/> representing the encryption level.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Returns the current encryption level.")]
		public EncryptionLevel EncryptionLevel
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.EncryptionLevel;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the browser has not more to download.
		/// </summary>
		/// <returns><see langword="true"/> if the browser is still downloading data from a web site; <see langword="false"/> if the <see cref="WebBrowser"/> is idle.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("True if the browser is busy.")]
		public bool IsBusy
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.IsBusy;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the browser is offline.
		/// </summary>
		/// <returns><see langword="true"/> if the browser is offline; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("True if the browser is offline")]
		public bool IsOffline
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.IsOffline;
			}
		}

		/// <summary>
		/// Gets a value indicating the <see cref="ReadyState"/> of the <see cref="WebBrowser"/>.
		/// </summary>
		/// <returns>One of the <see cref="ReadyState"/> values.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ReadyState ReadyState
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.ReadyState;
			}
		}

		/// <summary>Gets a value describing the current status of the web page.</summary>
		/// <returns>The current status of the document.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string StatusText
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.StatusText;
			}
		}
		
		/// <summary>Gets or sets whether script errors are suppressed for the <see cref="WebBrowser"/>.</summary>
		/// <returns><see langword="true"/> if script errors should be suppressed; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool SuppressScriptErrors
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.SuppressScriptErrors;
			}
			set
			{
				// The setter goes through the same wait and exception as the getter before the
				// value reaches the browser.
				VerifyBrowser();
				HtmlBrowser.SuppressScriptErrors = value;
			}
		}

		/// <summary>Gets or sets the Uniform Resource Locator (URL) of the current document.</summary>
		/// <returns>The current document.</returns>
		/// <exception cref="ArgumentNullException">value is <see langword="null"/>.</exception>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Generic)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Uri Url
		{
			get
			{
				VerifyBrowser();
				return HtmlBrowser.Url;
			}
			set
			{
				// Setting the URL waits for the browser like every other member here, so it can
				// block or throw ControlNotCreatedException before any navigation starts.
				VerifyBrowser();
				HtmlBrowser.Url = value;
			}
		}
		/// <summary>
		/// Stops the web browser from navigating to another Web page and terminates all other scripts or downloads that were in process.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Close()
		{
			// Like every action method here, this waits for the control and the browser first and
			// throws ControlNotCreatedException if either fails to appear.
			VerifyBrowser();
			HtmlBrowser.Close();
		}

		/// <summary>
		/// Navigates to the previous item in the history list.
		/// </summary>
		/// <returns><see langword="true"/> if the call succeeded; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Description("Navigates the browser to the previous history item.")]
		public bool GoBack()
		{
			VerifyBrowser();
			return HtmlBrowser.GoBack();
		}

		/// <summary>
		/// Navigates to the next item in the history list.
		/// </summary>
		/// <returns><see langword="true"/> if the call succeeded; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Description("Navigates the browser to the next history item.")]
		public bool GoForward()
		{
			VerifyBrowser();
			return HtmlBrowser.GoForward();
		}

		/// <summary>
		/// Navigates to the current page designated as Home page.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Description("Navigates the browser to the home page.")]
		public void GoHome()
		{
			VerifyBrowser();
			HtmlBrowser.GoHome();
		}


		/// <summary>
		/// Navigates to the current designated URL for searching.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		[Description("Navigates the browser to the browser page.")]
		public void GoSearch()
		{
			VerifyBrowser();
			HtmlBrowser.GoSearch();
		}
		
		/// <summary>
		/// Navigates to the specified relative Web page.
		/// </summary>
		/// <param name="urlString">A string that contains the Uniform Resource Locator (URL) of the document to display.</param>
		/// <returns><see langword="true"/> if the navigation is successful; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public bool RelativeNavigate(string urlString)
		{
			VerifyBrowser();
			return HtmlBrowser.RelativeNavigate(urlString);
		}

		/// <summary>
		/// Navigates to the specified relative Web page.
		/// </summary>
		/// <param name="url">A System.Uri that contains the Uniform Resource Locator (URL) of the document to display.</param>
		/// <returns><see langword="true"/> if the navigation is successful; otherwise, <see langword="false"/>.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public bool RelativeNavigate(Uri url)
		{
			VerifyBrowser();
			return HtmlBrowser.RelativeNavigate(url);
		}

		/// <summary>
		/// Navigates to the specified Uniform Resource Locator (URL).
		/// </summary>
		/// <param name="urlString">A string that specifies the path to the document to load.</param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Navigate(string urlString)
		{
			VerifyBrowser();
			HtmlBrowser.Navigate(urlString);
		}

		/// <summary>
		/// Navigates to the specified Uniform Resource Locator (URL) in a new window or in the current window, depending on the <see langword="true"/> value of the parameter.
		/// </summary>
		/// <param name="urlString">A string that specifies the path to the document to load.</param>
		/// <param name="newWindow"><see langword="true"/> if <paramref name="urlString"/> should load in a new window; otherwise, <see langword="false"/>.</param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Navigate(string urlString, bool newWindow)
		{
			VerifyBrowser();
			HtmlBrowser.Navigate(urlString, newWindow);
		}

		/// <summary>
		/// Navigates to the specified Uniform Resource Locator (URL) in a new window or in the current window.
		/// </summary>
		/// <param name="urlString">URL to display.</param>
		/// <param name="option"><see cref="NavigateOption"/> for the URL.</param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Navigate(string urlString, NavigateOption option)
		{
			VerifyBrowser();
			HtmlBrowser.Navigate(urlString, option);
		}

		/// <summary>
		/// Navigates to the specified Uniform Resource Locator (URL) in the specified target frame.
		/// </summary>
		/// <param name="urlString">A string that specifies the path to the document to load.</param>
		/// <param name="frame">A string that specifies the target frame into which to load the document.</param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Navigate(string urlString, string frame)
		{
			VerifyBrowser();
			HtmlBrowser.Navigate(urlString, frame);
		}

		/// <summary>
		/// Displays the Print dialog box and prints the active document.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Print()
		{
			VerifyBrowser();
			HtmlBrowser.Print();
		}

		/// <summary>
		/// Reloads the current document.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Refresh()
		{
			VerifyBrowser();
			HtmlBrowser.Refresh();
		}

		/// <summary>
		/// Reloads the current document using the specified <see cref="RefreshOption"/> value.
		/// </summary>
		/// <param name="opt">Specifies how a document should refresh, based on cache-validation settings.</param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Refresh(RefreshOption opt)
		{
			VerifyBrowser();
			HtmlBrowser.Refresh(opt);
		}

		/// <summary>
		/// Displays the HTML PageSetup dialog box, which allows the user to control the page layout attributes of the active document.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowPageSetupDialog()
		{
			VerifyBrowser();
			HtmlBrowser.ShowPageSetupDialog();
		}

		/// <summary>
		/// Displays the Print dialog box and prints the active document.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowPrintDialog()
		{
			VerifyBrowser();
			HtmlBrowser.ShowPrintDialog();
		}


		/// <summary>
		/// Displays the Print dialog box and prints the active document using the specified header and footer.
		/// </summary>
		/// <param name="header"></param>
		/// <param name="footer"></param>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowPrintDialog(string header, string footer)
		{
			VerifyBrowser();
			HtmlBrowser.ShowPrintDialog(header, footer);
		}

		/// <summary>
		/// Displays the preview of the active document in the print preview dialog box.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowPrintPreviewDialog()
		{
			VerifyBrowser();
			HtmlBrowser.ShowPrintPreviewDialog();
		}

		/// <summary>
		/// Displays the properties sheet dialog box.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowPropertiesDialog()
		{
			VerifyBrowser();
			HtmlBrowser.ShowPropertiesDialog();
		}

		/// <summary>
		/// Presents a Save As dialog box allowing the user to save the active document to disk.
		/// </summary>
        /// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void ShowSaveAsDialog()
		{
			VerifyBrowser();
			HtmlBrowser.ShowSaveAsDialog();
		}

		/// <summary>
		/// Discontinues navigation of the Web page.
		/// </summary>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		public void Stop()
		{
			VerifyBrowser();
			HtmlBrowser.Stop();
		}

		/// <summary>determines if this match control is valid.</summary>
		/// <returns>Returns HtmlBrowser of this match control when valid.</returns>
		/// <exception cref="ControlNotCreatedException">Thrown if control isn't attached."/></exception>
		protected virtual HtmlBrowser VerifyBrowser()
		{
			// The && short-circuits, so the browser wait runs only after WaitForCreate succeeds. A
			// failed control wait and a browser that never appears both end in the same
			// ControlNotCreatedException.
			if ( WaitForCreate() == true && WaitForBrowserCreate() )
			{
				return HtmlBrowser;
			}
			else
			{
				// The same exception covers both failures: the control not created, and the
				// browser not appearing within the timeout.
				throw new ControlNotCreatedException(this);
			}
		}
		
		private bool WaitForBrowserCreate()
		{
			// If the browser already exists, the method returns without sleeping.
			if(null != HtmlBrowser)
			{
				return true;
			}
			
			// The wait is split into 100 ms sleeps, so a Timeout of 5000 gives 50 sleeps and at
			// most about 5 seconds of waiting. A Timeout below 100 gives zero cycles, and the
			// method returns false right after the first null check.
			int repeat = Timeout/100;
			for (int cycles = 0; cycles < repeat; cycles++)
			{
				// Thread.Sleep blocks whichever thread called VerifyBrowser for the whole wait,
				// including a UI thread.
				System.Threading.Thread.Sleep(100);
				// The browser is checked again after every sleep, so the wait ends as soon as it
				// appears.
				if(null != HtmlBrowser) return true;
			}
			return false;
		}
		

		/// <summary>
		/// Attaches to the Target. 
		/// </summary>
		/// <param name="target">Target to attach.</param>
		/// <exception cref="PropertyUnassignedException">Attached to <see cref="DesktopAdapter"/>, but you did not assign the target.</exception>
		protected override void AttachTarget(ITarget target)
		{
			// base.AttachTarget runs first so that Target, and through it InternetExplorerServer,
			// is set before the cast below is used. GetAllowedTargetType limits the target to
			// InternetExplorerServer.
			base.AttachTarget(target);

			//Get the notification that the html browser is attached
			InternetExplorerServer.DocumentRetrieved += new EventHandler(OnDocumentRetrieved);
			
			//NOTE: need to have the browser created before we start attaching all the events:
			// (i.e. we can't simply fall through to the control attaching)
			if (HtmlBrowser != null)
			{
				AttachBrowser();
			}
			else
			{
				// With IgnoreMainBrowser set and no browser yet, the child controls are matched
				// directly against the server instead of waiting for a browser.
				if (Adapter.IgnoreMainBrowser)
				{
					//try to match the controls directly
					ITargetProvider matchTarget = InternetExplorerServer;
					// The server is passed as an ITargetProvider, so the children are matched
					// against it directly.
					MatchingService.MatchControls(Controls, matchTarget, false);
				}
			}
			
		}
		
		/// <summary>
		/// Attaches cached controls.
		/// </summary>
		/// <param name="target">Target to attach.</param>
		protected override void AttachControls(ITarget target)
		{
			// Without a browser, this override matches nothing. With one, matching goes through
			// the IHtmlMatchingService on the server's site.
			if(HtmlBrowser != null)
			{
				IHtmlMatchingService service = InternetExplorerServer.Site.GetService(typeof(IHtmlMatchingService)) as IHtmlMatchingService;
				
				// A site without the matching service is an error here, not a skipped step.
				if(service == null)
				{
					throw new ServiceNotAvailableException(typeof(IHtmlMatchingService));
				}
				
				// The browser is matched as a whole, and the service handles its pages and
				// elements.
				service.MatchBrowser(HtmlBrowser);
			}
		}
		
		#region Detach Target
		/// <summary>
		/// Detaches the Target. 
		/// </summary>
		protected override void DetachTarget()
		{
			//no-one can be listening at this point, so we don't need to marshall the event unsubscribes through the events:
			if (HtmlBrowser != null)
			{
				// Removing a newly built delegate works because delegates compare equal by target
				// and method, so each line removes the handler added in AttachBrowser.
				HtmlBrowser.CanGoBackChanged -= new EventHandler(OnCanGoBackChanged);
				HtmlBrowser.CanGoForwardChanged -= new EventHandler(OnCanGoForwardChanged);
				HtmlBrowser.DocumentCompleted -= new DocumentCompletedEventHandler(OnDocumentCompleted);
				HtmlBrowser.DocumentTitleChanged -= new EventHandler(OnDocumentTitleChanged);
				HtmlBrowser.EncryptionLevelChanged -= new EventHandler(OnEncryptionLevelChanged);
				HtmlBrowser.FileDownload -= new System.ComponentModel.CancelEventHandler(OnFileDownload);
				HtmlBrowser.Navigated -= new NavigatedEventHandler(OnNavigated);
				HtmlBrowser.Navigating -= new NavigatingEventHandler(OnNavigating);
				HtmlBrowser.NavigationError -= new NavigationErrorEventHandler(OnNavigationError);
				HtmlBrowser.NewWindow -= new System.ComponentModel.CancelEventHandler(OnNewWindow);
				HtmlBrowser.ProgressChanged -= new ProgressChangedEventHandler(OnProgressChanged);
				HtmlBrowser.StatusTextChanged -= new EventHandler(OnStatusTextChanged);
			}
			// The flag is cleared even when HtmlBrowser is already null, so the next attach always
			// subscribes again.
			mIsBrowserAttached = false;
			base.DetachTarget();

		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// Attaches to the targeted browser.
		/// </summary>
		protected virtual void AttachBrowser()
		{
			// Both AttachTarget and OnDocumentRetrieved lead here. Holding Target.SyncRoot makes
			// the check of mIsBrowserAttached and the twelve subscriptions one step, so two
			// callers cannot both subscribe and have every browser event raised twice.
			lock (Target.SyncRoot)
			{
				if (mIsBrowserAttached == false)
				{
					HtmlBrowser.CanGoBackChanged += new EventHandler(OnCanGoBackChanged);
					HtmlBrowser.CanGoForwardChanged += new EventHandler(OnCanGoForwardChanged);
					HtmlBrowser.DocumentCompleted += new DocumentCompletedEventHandler(OnDocumentCompleted);
					HtmlBrowser.DocumentTitleChanged += new EventHandler(OnDocumentTitleChanged);
					HtmlBrowser.EncryptionLevelChanged += new EventHandler(OnEncryptionLevelChanged);
					HtmlBrowser.FileDownload += new System.ComponentModel.CancelEventHandler(OnFileDownload);
					HtmlBrowser.Navigated += new NavigatedEventHandler(OnNavigated);
					HtmlBrowser.Navigating += new NavigatingEventHandler(OnNavigating);
					HtmlBrowser.NavigationError += new NavigationErrorEventHandler(OnNavigationError);
					HtmlBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(OnNewWindow);
					HtmlBrowser.ProgressChanged += new ProgressChangedEventHandler(OnProgressChanged);
					HtmlBrowser.StatusTextChanged += new EventHandler(OnStatusTextChanged);
					// The flag is set only after all handlers are added. DetachTarget resets it,
					// which lets a later attach subscribe again.
					mIsBrowserAttached = true;
				}
			}
		}

		/// <summary>
		/// Event handler for the mshtml browser attached event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void OnDocumentRetrieved(object sender, EventArgs e)
		{	
			//NOTE: the control needs to have the browser created before the events are attached:
			//down in AttachTarget, the control will be explicitly attached to in that case
			if (HtmlBrowser != null)
			{
				// AttachBrowser checks mIsBrowserAttached under a lock, so this call does nothing
				// if AttachTarget has already hooked the browser.
				AttachBrowser();
			}
		}
		
		#endregion //event handlers
		/// <summary>
		/// Called when the value of the <see cref="CanGoBack"/> property changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnCanGoBackChanged(object sender, EventArgs args)
		{
			// Passed on through FireEventAsynchronously under the same static key that the
			// CanGoBackChanged accessors register with.
			FireEventAsynchronously(WebBrowser.CanGoBackChangedEvent, args);		
		}
		
		/// <summary>
		/// Called when the value of the <see cref="CanGoForward"/> property changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnCanGoForwardChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(WebBrowser.CanGoForwardChangedEvent, args);
		}
		
		/// <summary>
		/// Called when a document being navigated to in a <see cref="WebBrowser"/> reaches its readystate of "Completed".
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnDocumentCompleted(object sender, DocumentCompletedEventArgs args)
		{
			// The trace line is written after the event is queued, so in the log it can come
			// before the listeners run.
			FireEventAsynchronously(WebBrowser.DocumentCompletedEvent, args);
			Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this, "Browser Document Complete");
		}
		
		/// <summary>
		/// Called when the title of the document changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnDocumentTitleChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(WebBrowser.DocumentTitleChangedEvent, args);
		}
		
		/// <summary>
		/// Called when the value of the <see cref="EncryptionLevel"/> property changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnEncryptionLevelChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(WebBrowser.EncryptionLevelChangedEvent, args);
		}
		
		/// <summary>
		/// Called when the application host receives a file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnFileDownload(object sender, System.ComponentModel.CancelEventArgs args)
		{
			// Unlike most events here, this one is raised synchronously. Listeners therefore run,
			// and can set Cancel on the shared args, before control returns to the browser.
			FireEvent(WebBrowser.FileDownloadEvent, args);
		}
  
		/// <summary>
		/// Called when the web browser navigates to a new web page.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnNavigated(object sender, NavigatedEventArgs args)
		{
			FireEventAsynchronously(WebBrowser.NavigatedEvent, args);
			Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this, "Browser Navigated");
		}
		
		/// <summary>
		/// Called when a navigation operation is being conducted.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnNavigating(object sender, NavigatingEventArgs args)
		{
			// Raised synchronously, like FileDownload and NewWindow, so listeners finish handling
			// the navigation before the browser goes on.
			FireEvent(WebBrowser.NavigatingEvent, args); 
		}

		/// <summary>
		/// Called when an asynchronous navigation is stopped because some error occurs.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnNavigationError(object sender, NavigationErrorEventArgs args)
		{
			FireEventAsynchronously(WebBrowser.NavigationErrorEvent, args);  
		}

		/// <summary>
		/// Called when a new browser window is about to be created.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnNewWindow(object sender, System.ComponentModel.CancelEventArgs args)
		{
			// Raised synchronously so that a listener's Cancel on args is in place before this
			// handler returns to the browser.
			FireEvent(WebBrowser.NewWindowEvent, args); 
		}

		/// <summary>
		/// Called when a  URL is downloaded to a <see cref="WebBrowser"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnProgressChanged(object sender, ProgressChangedEventArgs args)
		{
			FireEventAsynchronously(WebBrowser.ProgressChangedEvent, args);
		}

		/// <summary>
		/// Called when a document property changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected virtual void OnStatusTextChanged(object sender, EventArgs args)
		{
			FireEventAsynchronously(WebBrowser.StatusTextChangedEvent, args);
		}
	}
}
