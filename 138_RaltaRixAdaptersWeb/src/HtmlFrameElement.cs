/*
 * Wraps a native MSHTML frame or inline frame element. It exposes its layout attributes, its
 * source URL and the document loaded inside it. For frames whose native object also supports
 * IWebBrowser2, a nested HtmlBrowser is created on first use. Browser events are relayed through
 * this element by attaching one forwarding handler per event while at least one subscriber exists.
 * GetTargets presents the frame's document as its only child once that document is at least
 * interactive. Disposal tears down the nested browser this element created.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Diagnostics;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;

using SHDocVw;
using mshtml;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents an Inline Frame element in an HTML document.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.HtmlFrameElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(RaltaRix.Adapters.Web.Controls.Frame))]
	[ToolboxItem(false)]
	public class HtmlFrameElement : HtmlElement, IHtmlFrameTarget
	{
		#region Private member variables
		/// <summary>
		/// Assigned in Initialize and cleared in Dispose; the attribute properties read and write
		/// it through NativeFrameBase.
		/// </summary>
		private mshtml.IHTMLFrameBase mIHTMLFrameBase;
		/// <summary>
		/// Set in Initialize from the element's parent. It is null when the parent is not a
		/// frameset.
		/// </summary>
		private HtmlFrameSetElement mFrameSetElement;
		/// <summary>
		/// Created lazily by FrameBrowser, owned by this element, and disposed in Dispose.
		/// </summary>
		private HtmlBrowser mFrameBrowser;
		#endregion

		/// <summary>
		/// Lazily builds and caches the HtmlBrowser for the frame's content. It returns null when
		/// the native frame does not support IWebBrowser2, and in that case it tries again on the
		/// next call.
		/// </summary>
		[Browsable(false)]
		public HtmlBrowser FrameBrowser
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(this.GetType().Name);
				}

				// The browser is created once and cached; later calls return the same instance
				// until disposal.
				if (this.mFrameBrowser == null)
				{
					// The as-cast on a COM object asks the frame for IWebBrowser2. Only frames
					// that host their own browser support it.
					SHDocVw.IWebBrowser2 browser = this.mIHTMLFrameBase as SHDocVw.IWebBrowser2;
					if (browser != null)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB,
							this.Adapter,
							this,
							"Initializing Frame Browser...");

						// The browser is created through the target container and initialized with
						// this element as its frame, which ties it to the element's adapter and
						// server.
						HtmlBrowser tmp = (HtmlBrowser)this.TargetContainer.CreateTarget(typeof(HtmlBrowser));
						tmp.Initialize(this.Adapter, this.Document.InternetExplorerServer, browser, this);
						this.mFrameBrowser = tmp;
					}
				}
				return this.mFrameBrowser;
			}
		}

		/// <summary>
		/// Gets underlying native COM mshtml.IHTMLFrameBase object of this instance.
		/// </summary>
		[Browsable(false)]
		public mshtml.IHTMLFrameBase NativeFrameBase
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(this.GetType().Name);
				}

				return this.mIHTMLFrameBase;
			}
		}

 
		/// <summary>
		/// Gets DocumentId of this target.
		/// </summary>
		[Browsable(true)]
		[ReadOnly(true)]
		[Description("Gets DocumentId of this target.")]
		public string DocumentId
		{
			get
			{
				// Falls back to an empty string when no document is attached.
				return (this.Document != null) ? this.Document.DocumentId.ToString() : string.Empty;
			}
		}
 
        /// <summary>
        /// Gets value of this target.
        /// </summary>
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Gets value of this target.")]
        public override string Value
        {
			get
			{
				// Returns the raw src attribute, unresolved, with null turned into an empty
				// string.
				return this.NativeFrameBase.src ?? string.Empty;
			}
        }


 
        /// <summary>
        /// Gets border width.
        /// </summary>
        /// <value>
        /// The border.
        /// </value>
        public int Border
        {
			get
			{
                object border = this.NativeFrameBase.border;

				return 0;
			}
			set
            {
			}
		}
 
        /// <summary>
        /// Gets a value indicating whether the border should be displayed.
        /// </summary>
        /// <value><c>true</c> if a border should be displayed; otherwise, <c>false</c> if no border should be displayed.</value>
        public bool FrameBorder
        {
			get
			{
				bool retval = false;

				// The attribute is trimmed, so " yes " counts the same as "yes".
				string frameborder = (this.NativeFrameBase.frameBorder != null) ? this.NativeFrameBase.frameBorder.Trim() : null;

				if (frameborder != null)
				{
					// Only "1" or "yes" in any letter case mean true. "0", "no", any other text or
					// a missing attribute all give false.
					if ((string.Compare("1", frameborder, false) == 0) || (string.Compare("yes", frameborder, true) == 0))
					{
						retval = true;
					}
				}
				return retval;
			}
			set
			{
                // Always writes the numeric form, so a value set here reads back through the "1"
                // branch above.
                this.NativeFrameBase.frameBorder = value ? "1" : "0";
			}
		}

        /// <summary>
        /// Gets the width of the lines between individual elements.
        /// </summary>
        /// <value>The width of the space between the frames.</value>
        public int FrameSpacing
        {
			get
			{
                object value = this.NativeFrameBase.frameSpacing;

				return 0;
			}
			set
            {
			}
		}
 
        /// <summary>
        /// Gets or sets the height of the frame's top and bottom margin.
        /// </summary>
        /// <value>The height (in pixels) of the top and bottom frame margins.</value>
        public int MarginHeight
        {
			get
			{
                object value = this.NativeFrameBase.marginHeight;

				return 0;
			}
			set
            {
								
			}
		}
 
        /// <summary>
        /// Gets the width of the frame's left and right margin.
        /// </summary>
        /// <value>The width (in pixels) of the left and right frame margins.</value>
        public int MarginWeight
        {
			get
			{
                object value = this.NativeFrameBase.marginWidth;

				return 0;
			}
			set
            {
			}
		}
 
        /// <summary>
        /// Gets or sets the name that was assigned to this element by its developer.
        /// </summary>
        /// <value>A string containing the name that was assigned to this element by its developer.</value>
        [Browsable(true)]
        [ReadOnly(false)]
		[Description("Gets or sets the name that was assigned to this element by its developer.")]
        public override string Name
        {
            get
            {
                return this.NativeFrameBase.name;
            }
            set
            {
                this.NativeFrameBase.name = value;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether users can resize the window by dragging its borders.
        /// </summary>
        /// <value><c>true</c> users may resize the window by dragging its border; otherwise, <c>false</c> if users aren't allowed to resize the window.</value>
        public bool AllowResize
        {
			get
			{
                // The native property is noResize, so both accessors invert it.
                return (!this.NativeFrameBase.noResize);
			}
			set
			{
                this.NativeFrameBase.noResize = (!value);
			}
		}
 
        /// <summary>
        /// Gets or sets scroll bar behavior.
        /// </summary>
        /// <value>A <see cref="Scrolling"/> enumeration indicating the scroll bar behavior.</value>
        public Scrolling Scrolling
        {
			get
			{
				Scrolling scrollVal = Scrolling.Auto;
				
				try
				{
					// The raw attribute is passed without trimming or a null check. A null or
					// unrecognised value makes Enum.Parse throw, which is logged and leaves the
					// default Auto.
					scrollVal = (Scrolling)Enum.Parse(typeof(Scrolling), this.NativeFrameBase.scrolling, true);
				}
				catch(Exception ex)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB,
						this.Adapter,
						this,
						string.Format("HtmlFrameElement.Scrolling.get - Exception retrieving property - {0}",ex.Message));
				}

				return scrollVal;
			}
			set
			{
                this.NativeFrameBase.scrolling = value.ToString();
			}
		}

        /// <summary>
        /// Gets or sets the URI of the document to display initially in the frame.
        /// </summary>
        /// <value>The source URL of this frame.</value>
        public Uri Source
        {
            get
            {
                Uri uri = null;

                // A relative src is resolved against the containing document's URL; with no src
                // the result is null.
                if (this.NativeFrameBase.src != null)
                    uri = new Uri(this.Document.Url, this.NativeFrameBase.src);

                return uri;
            }

            set
            {
                // Setting null writes null to src rather than an empty string.
                string val = value != null ? value.ToString() : null;

                this.NativeFrameBase.src = val;
            }
        }

		/// <summary>
		/// Each relay event below follows the same pattern: the forwarding handler on FrameBrowser
		/// is attached only when the first subscriber arrives and detached when the last one
		/// leaves, so the browser holds at most one handler from this element per event.
		/// </summary>
		public event DocumentCompletedEventHandler DocumentCompleted
		{
			add
			{
				// The registration check happens before AddEventHandler, so it sees whether this
				// is the first subscriber.
				if(!this.IsEventHandlerRegister(HtmlFrameElement.DocumentCompletedEvent))
					FrameBrowser.DocumentCompleted += new DocumentCompletedEventHandler(OnDocumentCompleted);
				AddEventHandler(HtmlFrameElement.DocumentCompletedEvent, value);
			}
			remove
			{
				// Removal happens before the check, so the browser handler is detached exactly
				// when the last subscriber has gone. A freshly created delegate compares equal to
				// the one added because both bind the same method on the same instance.
				RemoveEventHandler(HtmlFrameElement.DocumentCompletedEvent, value);
				if(!this.IsEventHandlerRegister(HtmlFrameElement.DocumentCompletedEvent))
					FrameBrowser.DocumentCompleted -= new DocumentCompletedEventHandler(OnDocumentCompleted);
			}
		}

		public event System.ComponentModel.CancelEventHandler FileDownload
		{
			add
			{
				if(!this.IsEventHandlerRegister(FileDownloadEvent))
					FrameBrowser.FileDownload += new System.ComponentModel.CancelEventHandler(OnFileDownload);
				AddEventHandler(FileDownloadEvent, value);
			}
			remove
			{
				RemoveEventHandler(FileDownloadEvent, value);
				if(!this.IsEventHandlerRegister(FileDownloadEvent))
					FrameBrowser.FileDownload -= new System.ComponentModel.CancelEventHandler(OnFileDownload);
			}
		}

		public event NavigatedEventHandler Navigated
		{
			add
			{
				if(!this.IsEventHandlerRegister(NavigatedEvent))
					FrameBrowser.Navigated += new NavigatedEventHandler(OnNavigated);
				AddEventHandler(NavigatedEvent, value);
			}
			remove
			{
				RemoveEventHandler(NavigatedEvent, value);
				if(!this.IsEventHandlerRegister(NavigatedEvent))
					FrameBrowser.Navigated -= new NavigatedEventHandler(OnNavigated);
			}
		}

		public event NavigatingEventHandler Navigating
		{
			add
			{
				if(!this.IsEventHandlerRegister(NavigatingEvent))
					FrameBrowser.Navigating += new NavigatingEventHandler(OnNavigating);
				AddEventHandler(NavigatingEvent, value);
			}
			remove
			{
				RemoveEventHandler(NavigatingEvent, value);
				if(!this.IsEventHandlerRegister(NavigatingEvent))
					FrameBrowser.Navigating -= new NavigatingEventHandler(OnNavigating);
			}
		}

		public event NavigationErrorEventHandler NavigationError
		{
			add
			{
				if(!this.IsEventHandlerRegister(NavigationErrorEvent))
					FrameBrowser.NavigationError += new NavigationErrorEventHandler(OnNavigationError);
				AddEventHandler(NavigationErrorEvent, value);
			}
			remove
			{
				RemoveEventHandler(NavigationErrorEvent, value);
				if(!this.IsEventHandlerRegister(NavigationErrorEvent))
					FrameBrowser.NavigationError -= new NavigationErrorEventHandler(OnNavigationError);
			}
		}

		public event System.ComponentModel.CancelEventHandler NewWindow
		{
			add
			{
				if(!this.IsEventHandlerRegister(NewWindowEvent))
					FrameBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(OnNewWindow);
				AddEventHandler(NewWindowEvent, value);
			}
			remove
			{
				RemoveEventHandler(NewWindowEvent, value);
				if(!this.IsEventHandlerRegister(NewWindowEvent))
					FrameBrowser.NewWindow -= new System.ComponentModel.CancelEventHandler(OnNewWindow);
			}
		}

		#region Events
		/// <summary>
		/// Identity-only keys for the event handler store; each event's subscribers are kept under
		/// its own key.
		/// </summary>
		protected static readonly object DocumentCompletedEvent = new object();
		protected static readonly object FileDownloadEvent = new object();
		protected static readonly object NavigatedEvent = new object();
		protected static readonly object NavigatingEvent = new object();
		protected static readonly object NavigationErrorEvent = new object();
		protected static readonly object NewWindowEvent = new object();
		#endregion

		/// <summary>
		/// Initializes this instance of target.
		/// </summary>
		/// <param name="adapter">The owner adapter.</param>
		/// <param name="process">The owner process.</param>
		/// <param name="server"><see cref="InternetExplorerServer"/> instance.</param>
		/// <param name="browser"><see cref="HtmlBrowser"/> instance.</param>
		/// <param name="document"><see cref="HtmlDocument"/> instance.</param>
		/// <param name="nativeObject">Underlying native COM object.</param>
		public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// The cast throws if the native object is not a frame base, before any base
			// initialization runs.
			this.mIHTMLFrameBase = (mshtml.IHTMLFrameBase)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
			// Parent is read only after base.Initialize has run. The as-cast leaves the field null
			// when the parent is not an HtmlFrameSetElement.
			this.mFrameSetElement = this.Parent as HtmlFrameSetElement;
		}

		/// <summary>
		/// Returns the frame's document as the single child target once that document's ready state
		/// is at least Interactive. Before that, or when there is no nested browser or document, it
		/// returns null.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override System.Collections.ICollection GetTargets(IControl control)
		{
			// Calling FrameBrowser here can create the nested browser as a side effect if it does
			// not exist yet.
			if (this.FrameBrowser != null && this.FrameBrowser.Document != null && (int)this.FrameBrowser.Document.ReadyState >= (int)ReadyState.Interactive)
			{
				return new HtmlDocument[] { this.FrameBrowser.Document };
			}

			return null;
		}

		/// <summary>
		/// Called when this instance is about to be disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this.SyncRoot)
				{
					// The nested browser was created by this element, so it is disposed here. The
					// field is read directly so that no new browser is created during teardown.
					if (this.mFrameBrowser != null)
					{
						this.mFrameBrowser.Dispose();
					}
					this.mIHTMLFrameBase = null;
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Relays the nested browser's event to this element's subscribers and passes the same args
		/// object on.
		/// </summary>
		protected virtual void OnDocumentCompleted(object sender, DocumentCompletedEventArgs args)
		{
			FireEvent(HtmlFrameElement.DocumentCompletedEvent, args);
		}

		/// <summary>
		/// The same CancelEventArgs instance reaches the subscribers, so a Cancel they set is
		/// visible on the object the browser raised.
		/// </summary>
		protected virtual void OnFileDownload(object sender, System.ComponentModel.CancelEventArgs args)
		{
			FireEvent(HtmlFrameElement.FileDownloadEvent, args);
		}

		protected virtual void OnNavigated(object sender, NavigatedEventArgs args)
		{
			FireEvent(HtmlFrameElement.NavigatedEvent, args);
		}

		protected virtual void OnNavigating(object sender, NavigatingEventArgs args)
		{
			FireEvent(HtmlFrameElement.NavigatingEvent, args);
		}

		protected virtual void OnNavigationError(object sender, NavigationErrorEventArgs args)
		{
			FireEvent(HtmlFrameElement.NavigationErrorEvent, args);
		}

		protected virtual void OnNewWindow(object sender, System.ComponentModel.CancelEventArgs args)
		{
			FireEvent(HtmlFrameElement.NewWindowEvent, args);
		}
	}
}
