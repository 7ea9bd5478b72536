using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.NativeInterfaces;
using RaltaRix.Adapters.Web.Wrappers;
using RaltaRix.Adapters.Windows;
using RaltaRix.Common.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.Server.Events;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Web.WebBase.Targets;

using WindowsTimer = RaltaRix.Common.Utils.IdleTimer;

namespace RaltaRix.Adapters.Web
{
	[
		System.ComponentModel.Designer(
			"RaltaRix.Adapters.Web.Design.HtmlDocumentDesigner,RaltaRix.Adapters.Web.Design",
			"RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design"
		),
		TargetDescription(0, "Url"),
		TargetDescription(1, "Title"),
		System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Web.Controls.WebBrowser)),
		System.ComponentModel.ToolboxItem(false)
	]
	public class HtmlDocument : HtmlObject, ITargetProvider, IHtmlDocumentFocusHandler, ILogicalContainer, RaltaRix.Adapters.Windows.IHtmlDocumentTarget
	{
		internal bool IsRematchingElements
		{
			get { return mRematchingElements; }
		}

		#region Fields
		protected delegate HtmlElement CreateElementDelegate(mshtml.IHTMLElement nativeObject);

		protected delegate HtmlElement CreateElementByTagNameDelegate(string tagName);

		protected delegate HtmlElement GetElementByIdDelegate(string id);

		protected delegate HtmlElement GetElementFromPointDelegate(Point p);

		protected delegate HtmlElementCollection GetMatchingElementsDelegate(RaltaRix.Adapters.Web.Controls.WebControl control);

		protected static readonly HtmlObjectEventKey ClickEvent = new HtmlObjectEventKey(HtmlEvent.onclick);
		protected static readonly HtmlObjectEventKey ContextMenuEvent = new HtmlObjectEventKey(HtmlEvent.oncontextmenu);
		protected static readonly HtmlObjectEventKey DoubleClickEvent = new HtmlObjectEventKey(HtmlEvent.ondblclick);
		protected static readonly HtmlObjectEventKey FocusingEvent = new HtmlObjectEventKey(HtmlEvent.onfocusin);
		protected static readonly HtmlObjectEventKey KeyDownEvent = new HtmlObjectEventKey(HtmlEvent.onkeydown);
		protected static readonly HtmlObjectEventKey KeyPressEvent = new HtmlObjectEventKey(HtmlEvent.onkeypress);
		protected static readonly HtmlObjectEventKey KeyUpEvent = new HtmlObjectEventKey(HtmlEvent.onkeyup);
		protected static readonly HtmlObjectEventKey LosingFocusEvent = new HtmlObjectEventKey(HtmlEvent.onfocusout);
		protected static readonly HtmlObjectEventKey MouseDownEvent = new HtmlObjectEventKey(HtmlEvent.onmousedown);
		protected static readonly HtmlObjectEventKey MouseMoveEvent = new HtmlObjectEventKey(HtmlEvent.onmousemove);
		protected static readonly HtmlObjectEventKey MouseLeaveEvent = new HtmlObjectEventKey(HtmlEvent.onmouseout);
		protected static readonly HtmlObjectEventKey MouseOverEvent = new HtmlObjectEventKey(HtmlEvent.onmouseover);
		protected static readonly HtmlObjectEventKey MouseUpEvent = new HtmlObjectEventKey(HtmlEvent.onmouseup);
		protected static readonly HtmlObjectEventKey ReadyStateChangedEvent = new HtmlObjectEventKey(HtmlEvent.onreadystatechange);

		protected static readonly object DocumentChangedEvent = new object();
		protected static readonly object PageLostFocusEvent = new object();

		private delegate void RematchElementsDelegate(HtmlDocumentPendingChangeType pendingChanges);

		private CreateElementDelegate mCreateElementDelegate;
		private CreateElementByTagNameDelegate mCreateElementByTagNameDelegate;
		private GetElementByIdDelegate mGetElementByIdDelegate;
		private GetElementFromPointDelegate mGetElementFromPointDelegate;
		private GetElementCollectionDelegate mGetAllDelegate;
		private GetElementCollectionDelegate mGetFormsDelegate;
		private GetElementCollectionDelegate mGetFramesDelegate;
		private GetElementCollectionDelegate mGetImagesDelegate;
		private GetElementCollectionDelegate mGetLinksDelegate;
		private GetElementDelegate mGetActiveElementDelegate;
		private GetElementsByTagNameDelegate mGetElementsByTagNameDelegate;
		private GetElementsByIdAndTagNameDelegate mGetElementsByIdAndTagNameDelegate;
		private System.Windows.Forms.MethodInvoker mRefreshBodyDelegate;
		private RematchElementsDelegate mRematchElementsDelegate;
		private InvokeScriptInternalDelegate mInvokeScriptInternalDelegate;

		private const int SCRIPT_E_REPORTED = unchecked((int)0x80020101);
		private const int DISP_E_UNKNOWNNAME = unchecked((int)0x8002_0006);
		private const int RPC_E_SERVERFAULT = unchecked((int)0x80010105);
		private int mPid;
		private string mAdapterName;
		private readonly object mPendingElementChangeLock = new object();
		private const int MAXIMUM_PENDING_CHANGE_IDLE_TIMEOUT = 5000;
		private const string JAVA_SCRIPT_FILE = "RaltaRix.js";
		private const string	JAVA_SCRIPT_RALTARIXGETELEMENTSBYTAG = "RaltaRix.Adapters.Web.RaltaRixGetElementsByTag.js";
		private static readonly char mNULL_CHARACTER = Convert.ToChar(0);
		private static readonly string mNULL_CHARACTER_STRING = mNULL_CHARACTER.ToString();
		
		private static int mNextObjectId;
		private string mObjectId, mObjectPrefix;

		private GenericEventProxy mProxy;
		private readonly Dictionary<string, object> mPropertyBag = new Dictionary<string, object>();
		private HtmlElement mBody;
		private HtmlWindow mWindow;
		private Dictionary<HtmlNativePointer, HtmlElement> mElementHash;
		private Dictionary<string, HtmlElementCache> mElementCollectionHash;
		private mshtml.IHTMLDocument mIHTMLDocument;
		private mshtml.IHTMLDocument2 mIHTMLDocument2;
		private mshtml.IHTMLDocument3 mIHTMLDocument3;
		private mshtml.IHTMLDocument4 mIHTMLDocument4;
		private mshtml.IHTMLDocument5 mIHTMLDocument5;
		private mshtml.IHTMLWindow2 mScriptObject;

		private ITargetFactoryService mTargetFactoryService;

		private uint mDocumentId;
		private HtmlDocumentPendingChangeType mPendingChanges;
		private static string mJavaScriptFunctions;
		private static string mJavaScriptRaltaRixGetElementsByTag;
		private WindowsTimer mIdleTimer;
		private bool mIsDisposing;
		private long mGotFocusTime;
		private Uri mCachedUrl;
		private string mCachedTitle;
		private long mDuration;

		private DateTime mLoadTime = DateTime.MinValue;
		private DocumentLoadedType mLoadedType = DocumentLoadedType.None;		//Note, this should be loaded to None anywhere we are destroying the document or detaching it
		private IEventDataService mEventDataService;

		private bool mScriptInjected;
		private bool mScriptInjecting;
		private bool mGenericEventsInitialized;
		private bool mRematchingElements;

		private event ResolveParentDelegate ResolveParentEvent;
		#endregion

	#region Construction

	public HtmlDocument() 
	{
		mElementHash = new Dictionary<HtmlNativePointer, HtmlElement>();
		mElementCollectionHash = new Dictionary<string, HtmlElementCache>();

		mIdleTimer = new WindowsTimer();
		mIdleTimer.Idle += IdleTimerElapsedEventHandler;
		mIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAXIMUM_PENDING_CHANGE_IDLE_TIMEOUT);
		mLoadedType = DocumentLoadedType.None;
		mProxy = new GenericEventProxy(this);
	}

	#endregion

	#region Public Events

	public event HtmlElementEventHandler Click
	{
		add { AddEventHandler(ClickEvent, value); }
		remove { RemoveEventHandler(ClickEvent, value); }
	}
	
	public event HtmlElementEventHandler ContextMenu
	{
		add { AddEventHandler(ContextMenuEvent, value); }
		remove { RemoveEventHandler(ContextMenuEvent, value); }
	}

	public event HtmlElementEventHandler DoubleClick
	{
		add { AddEventHandler(DoubleClickEvent, value); }
		remove { RemoveEventHandler(DoubleClickEvent, value); }
	}

	public event HtmlElementEventHandler Focusing
	{
		add { AddEventHandler(FocusingEvent, value); }
		remove { RemoveEventHandler(FocusingEvent, value); }
	}
	
	public event KeyEventHandler KeyDown
	{
		add { AddEventHandler(KeyDownEvent, value); }
		remove { RemoveEventHandler(KeyDownEvent, value); }
	}

	public event KeyPressEventHandler KeyPress
	{
		add { AddEventHandler(KeyPressEvent, value); }
		remove { RemoveEventHandler(KeyPressEvent, value); }
	}

	public event KeyEventHandler KeyUp
	{
		add { AddEventHandler(KeyUpEvent, value); }
		remove { RemoveEventHandler(KeyUpEvent, value); }
	}

	public event HtmlElementEventHandler LosingFocus
	{
		add { AddEventHandler(LosingFocusEvent, value); }
		remove { RemoveEventHandler(LosingFocusEvent, value); }
	}
	
	public event MouseEventHandler MouseDown
	{
		add { AddEventHandler(MouseDownEvent, value); }
		remove { RemoveEventHandler(MouseDownEvent, value); }
	}
	
	public event HtmlElementEventHandler MouseMove
	{
		add { AddEventHandler(MouseMoveEvent, value); }
		remove { RemoveEventHandler(MouseMoveEvent, value); }
	}
	
	public event HtmlElementEventHandler MouseLeave
	{
		add { AddEventHandler(MouseLeaveEvent, value); }
		remove { RemoveEventHandler(MouseLeaveEvent, value); }
	}

	public event HtmlElementEventHandler MouseOver
	{
		add { AddEventHandler(MouseOverEvent, value); }
		remove { RemoveEventHandler(MouseOverEvent, value); }
	}
	
	public event MouseEventHandler MouseUp
	{
		add { AddEventHandler(MouseUpEvent, value); }
		remove { RemoveEventHandler(MouseUpEvent, value); }
	}

	public event HtmlElementEventHandler ReadyStateChanged
	{
		add { AddEventHandler(ReadyStateChangedEvent, value); }
		remove { RemoveEventHandler(ReadyStateChangedEvent, value); }
	}

	public event EventHandler DocumentChanged
	{
		add { AddEventHandler(DocumentChangedEvent, value); }
		remove { RemoveEventHandler(DocumentChangedEvent, value); }
	}

	public event HtmlDocumentFocusEventHandler PageLostFocus
	{
		add { AddEventHandler(PageLostFocusEvent, value); }
		remove { RemoveEventHandler(PageLostFocusEvent, value); }
	}

	#endregion

	#region Public Methods, Properties

	public override string ObjectId
	{
		get { return mObjectId; }
	}

	public string JavaScriptFunctions
	{
		get
		{
			if (mJavaScriptFunctions == null)
			{
				var file = string.Empty;
				try
				{
					var installFolder = ((Adapter)Adapter).StudioRuntimeProductLocation;
					file = Path.Combine(installFolder, JAVA_SCRIPT_FILE);
					Diagnostic.TraceVerbose(TraceCategory.WEB, $"Using Java script file {file}");
					if (File.Exists(file))
						mJavaScriptFunctions = File.ReadAllText(file, System.Text.Encoding.UTF8);
					else
						Diagnostic.TraceError(TraceCategory.WEB, string.Format("Could not find Java script file {0}", file));
				}
                catch (Exception ex)
				{
					Diagnostic.TraceError(TraceCategory.WEB, string.Format("Exception reading Java script file {0}", file));
                    Diagnostic.TraceError(TraceCategory.WEB, Diagnostic.ExceptionReport(ex));
                }
			}
			return mJavaScriptFunctions;
		}
	}
	
	/// <summary>
	/// This document's mshtml.IHTMLDocument interface.
	/// </summary>
	[Browsable(false)]
	public mshtml.IHTMLDocument NativeDocument
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return mIHTMLDocument;
		}
	}

	/// <summary>
	/// This document's mshtml.IHTMLDocument2 interface.
	/// </summary>
	[Browsable(false)]
	public mshtml.IHTMLDocument2 NativeDocument2
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return mIHTMLDocument2;
		}
	}

	/// <summary>
	/// This document's mshtml.IHTMLDocument3 interface.
	/// </summary>
	[Browsable(false)]
	public mshtml.IHTMLDocument3 NativeDocument3
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return mIHTMLDocument3;
		}
	}

	/// <summary>
	/// This document's mshtml.IHTMLDocument4 interface.
	/// </summary>
	[Browsable(false)]
	public mshtml.IHTMLDocument4 NativeDocument4
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return mIHTMLDocument4;
		}
	}

	/// <summary>
	/// This document's mshtml.IHTMLDocument5 interface.
	/// </summary>
	[Browsable(false)]
	public mshtml.IHTMLDocument5 NativeDocument5
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return mIHTMLDocument5;
		}
	}

	/// <summary>
	/// This document's mshtml.IPersistStream interface.
	/// </summary>
	[Browsable(false)]
	public NativeInterfaces.IPersistStream PersistStream
	{
		get
		{
			if (IsDisposed)
				throw new ObjectDisposedException(GetType().Name);
			return (NativeInterfaces.IPersistStream)mIHTMLDocument2;
		}
	}

	/// <summary>
	/// Returns the containing browser control.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	public override ITarget ParentTarget
	{
		get
		{
			var parent = (ITarget) Browser;
			if (parent == null)
			{
				parent = this.InternetExplorerServer;
			}

			return parent;
		}
	}

	/// <summary>
	/// Gets the current target container from which targets will be allocated.
	/// </summary>
	protected virtual ITargetFactoryService TargetFactoryService
	{
		get
		{
			if (mTargetFactoryService == null)
			{
				mTargetFactoryService = Site.GetService(typeof(ITargetFactoryService)) as ITargetFactoryService;
				if (mTargetFactoryService == null)
				{
					throw new ServiceNotAvailableException(typeof(ITargetFactoryService));
				}
			}
			return mTargetFactoryService;
		}
	}

	/// <summary>
	/// Gets the underlying window handle of this occurrence.
	/// </summary>
	[Browsable(false)]
	public IntPtr WindowHandle
	{
		get
		{
			if ( InternetExplorerServer != null )
			{
				return InternetExplorerServer.Handle;
			}
			return IntPtr.Zero;
		}
	}

	/// <summary>
	/// Gets the document ID as a hexedecimal string.
	/// </summary>
	[DisplayName("Document ID")]
	[Description("The internal ID for this document.  This ID may change every time the application is run.")]
	public string DocumentIdAsString
	{
		get { return DocumentId.ToString("X"); }
	}

	/// <summary>
	/// Gets the containing WebPage.
	/// </summary>
	[Browsable(false)]
	public RaltaRix.Adapters.Web.Controls.WebPage WebPage
	{
		get { return Control as RaltaRix.Adapters.Web.Controls.WebPage; }
	}

	/// <summary>
	/// Gets the current active element on this document.
	/// </summary>
	[Browsable(false)]
	public HtmlElement ActiveElement 
	{ 
		get { return GetActiveElement(); }
	}

	/// <summary>
	/// Gets or sets the document active link color.
	/// </summary>
	public Color ActiveLinkColor
	{
		get
		{
			return ColorFromObject(NativeDocument2.alinkColor);
		}
		set
		{
			NativeDocument2.alinkColor = ColorToInteger(value);
		}
	}

	/// <summary>
	/// Gets the current HtmlFrameElement(s) on this document in depth-first order.
	/// </summary>
	[Browsable(false)]
	public IEnumerable<HtmlFrameElement> AllFrames
	{
		get
		{
			foreach ( HtmlFrameElement frame in SafeGetListOfFrames() )
			{
				yield return frame;
				if (frame != null && frame.FrameBrowser != null &&
					(int)frame.FrameBrowser.ReadyState >= (int)WebBrowserReadyState.Interactive && 
					frame.FrameBrowser.Document != null)
				{
					List<HtmlFrameElement> listOfFrames = null;
					try
					{
						listOfFrames = new List<HtmlFrameElement>(frame.FrameBrowser.Document.AllFrames);
					}
					catch (Exception exc)
					{
						if (WebAdapter.IsIgnorableWebException(exc))
						{
							Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null,
								$@"HtmlDocument.GetFrames : {exc.GetType().Name} occurred for document ID {DocumentIdAsString} when enumerating frames");
						}
						else
						{
							throw;
						}
					}

					if (listOfFrames != null)
					{
						foreach (HtmlFrameElement child in listOfFrames)
						{
							yield return child;
						}
					}
				}

			}
		}
	}

	/// <summary>
	/// Gets every element on the document.
	/// </summary>
	[Browsable(false)]
    	public HtmlElementCollection All
	{
		get { return GetAll(); }
	}

	/// <summary>
	/// Gets or sets the document background color.
	/// </summary>
	public Color BackColor
	{
		get
		{
			return ColorFromObject(NativeDocument2.bgColor);
		}
		set
		{
			NativeDocument2.bgColor = ColorToInteger(value);
		}
	}

	/// <summary>
	/// Gets the document's body element.
	/// </summary>
	[Browsable(false)]
	public HtmlElement Body 
	{ 
		get 
		{ 
			if (mBody == null || mBody.IsDisposed)
				RefreshBody();
			return mBody; 
		}
	}

	/// <summary>
	/// Gets or sets the current cookie value of the document.
	/// </summary>
	public string Cookie
	{
		get
		{
			return NativeDocument2.cookie;
		}

		set
		{
			NativeDocument2.cookie = value;
		}
	}

	/// <summary>
	/// Gets the default browser encoding as specified by the L_DEFAULTENCODING_TEXT locale constant.
	/// </summary>
	public string DefaultEncoding
	{
		get
		{
			return NativeDocument2.defaultCharset;
		}
	}

	/// <summary>
	/// Gets or sets the document domain name.
	/// </summary>
	public string Domain
	{
		get
		{
			return NativeDocument2.domain;
		}

		set
		{
			NativeDocument2.domain = value;
		}
	}

	/// <summary>
	/// Gets the encoding used for the document.
	/// </summary>
	public string Encoding
	{
		get
		{
			return NativeDocument2.charset;
		}

		set
		{
			NativeDocument2.charset = value;
		}
	}

	/// <summary>
	/// Gets the focused status of this document, or the nearest contained child document.
	/// </summary>
	public bool Focused
	{
		get
		{
			return NativeDocument4.hasFocus();
		}
	}
	
	/// <summary>
	/// Gets or sets the default foreground color for text in the document.
	/// </summary>
	public Color ForeColor
	{
		get
		{
			return ColorFromObject(NativeDocument2.fgColor);
		}
		set
		{
			NativeDocument2.fgColor = ColorToInteger(value);
		}
	}

	/// <summary>
	/// Returns a collection of all the forms within the document.
	/// </summary>
	[Browsable(false)]
	public HtmlElementCollection Forms
	{
		get { return GetForms(); }
	}

	/// <summary>
	/// Returns a collection of all the frames within the document.
	/// </summary>
	[Browsable(false)]
	public HtmlElementCollection Frames
	{
		get { return GetFrames(); }
	}

	/// <summary>
	/// Returns a collection of all the images within the document.
	/// </summary>
	[Browsable(false)]
	public HtmlElementCollection Images
	{
		get { return GetImages(); }
	}

	/// <summary>
	/// Gets or sets the document color of unvisited links.
	/// </summary>
	public Color LinkColor
	{
		get
		{
			return ColorFromObject(NativeDocument2.linkColor);
		}
		set
		{
			NativeDocument2.linkColor = ColorToInteger(value);
		}
	}

	/// <summary>
	/// Returns a collection of all the links within the document.
	/// </summary>
	[Browsable(false)]
	public HtmlElementCollection Links
	{
		get { return GetLinks(); }
	}

	/// <summary>
	/// Gets the ready state of this document.
	/// </summary>
	public ReadyState ReadyState
	{
		get
		{
			ReadyState state = ReadyState.Uninitialized;
			try
			{
				string readyState = NativeDocument2.readyState;
				readyState = readyState != null ? readyState.Trim() : null;
				if (readyState != null)
				{
					state = (ReadyState) Enum.Parse(typeof(ReadyState), readyState, true);
				}
			}
			catch (Exception ex)
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, 
					"ReadyState returned as 'Uninitialized' because reading NativeDocument2.readyState failed; Message : " + ex.Message);
			}

			return state;

		}
	}

	/// <summary>
	/// Gets a value indicating the reading order of the object.
	/// </summary>
	public bool RightToLeft
	{
		get
		{
			return NativeDocument3.dir == "rtl";
		}
		set
		{
			NativeDocument3.dir = value ? "rtl" : "ltr";
		}
	}

	/// <summary>
	/// Gets the complete source of the current document.
	/// </summary>
	[Browsable(false)]
	public string Source
	{
		get
		{
			string source = null;
			IStream stream;
			RaltaRix.Interop.External.Windows.Ole.CreateStreamOnHGlobal(IntPtr.Zero, true, out stream);
			if ( stream != null )
			{
				PersistStream.Save(stream, false);
				using ( var cs = new NativeInterfaces.ComStream((IStream)stream) )
				{
					cs.Position = 0;
					using ( var sr = new StreamReader(cs))
					{
						source = sr.ReadToEnd();
					}
				}
			}
			if ((source != null) && (source.Contains(mNULL_CHARACTER_STRING)))
			{
				source = source.Replace(mNULL_CHARACTER, ' ');
			}
			return source;
		}
	}

	/// <summary>
	/// Gets or sets the title for the current document.
	/// </summary>
	public string Title
	{
		get
		{
			return NativeDocument2.title;
		}
		set
		{
			NativeDocument2.title = value;
		}
	}

	protected Uri FormatUrl(string url)
	{
		try
		{
			if ( url == null )
			{
				return null;
			}
			return new Uri(url);
		}
		catch (UriFormatException)
		{
			// Give it a 2nd chance by replacing the HTML tags that will not pass the parser
			// for SAP
			if ( url != null && url.StartsWith("saphtmlp", StringComparison.InvariantCultureIgnoreCase) )
			{
				url = url.Replace('{', '_').Replace('}', '_');
					return new Uri(url);
			}
			throw;
		}
	}

	/// <summary>
	/// Gets or sets the URL for the current document.
	/// </summary>
	public Uri Url
	{
		get
		{
			string url = NativeDocument2.url;
			return FormatUrl(url);
		}
		set
		{
			NativeDocument2.url = value.AbsoluteUri;
		}
	}

	/// <summary>
	/// Gets or sets the document color of visited links.
	/// </summary>
	public Color VisitedLinkColor
	{
		get
		{
			return ColorFromObject(NativeDocument2.vlinkColor);
		}
		set
		{
			NativeDocument2.vlinkColor = ColorToInteger(value);
		}
	}

	/// <summary>
	/// Gets the HtmlWindow corresponding to this document.
	/// </summary>
	/// 
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public HtmlWindow Window
	{
		get
		{
			return mWindow;
		}
	}

	#endregion

	#region Inherited from ITarget

    [ReadOnly(true)]
	public override string Name
	{
		get { return Title; }
		set { }
	}
	
	[TypeConverter("RaltaRix.Adapters.LongPropertyConverter,RaltaRix.Adapters")]
	public override string Text
	{
		get
		{
			var text = default(string);
			try
			{
				text = NativeDocument3.documentElement.outerHTML;
			}
			catch ( Exception ex )
			{
				Diagnostic.PublishException(ex);
			}
			return text;
		}
		set { }
	}
	
	public override string Id
	{
		get
		{
			return mCachedUrl.ToString();
		}
	}
	
	public override long Duration
	{
		get
		{
			return mDuration;
		}
	}

	public DateTime LoadTime
	{
		get
		{
			return mLoadTime;
		}
	}

	public DocumentLoadedType LoadedType
	{
		get
		{
			return mLoadedType;
		}
		set
		{
			//This method ensures that we iteratively increment the LoadedType for the document when we hit different hierarchical states.  This means we only
			//do something when the new state is a higher level state than the old state.
			if (((int)mLoadedType == (int)DocumentLoadedType.None) || ((int)value > (int)mLoadedType))
				mLoadedType = value;
		}
	}

	#endregion

	#region Overrides of HtmlObject

	/// <summary>
	/// Initializes this object with its corresponding native mshtml object and
	/// its containing HtmlBrowser.
	/// </summary>
	/// <param name="server"></param>
	/// <param name="browser"></param>
	/// <param name="document">the containing document</param>
	/// <param name="nativeObject">a valid mshtml IDispatch object</param>
	public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
	{
		int number = Interlocked.Increment(ref mNextObjectId);
		mObjectId = $"HTMLDOCUMENT:{server.Handle:X8}:{number}";
		mObjectPrefix = $"HTMLELEMENT:{server.Handle:X8}:{number}:";
		mAdapterName = adapter.Name;
		mPid = process.Pid;
		mIHTMLDocument = (mshtml.IHTMLDocument)nativeObject;
		mIHTMLDocument2 = (mshtml.IHTMLDocument2)nativeObject;
		mIHTMLDocument3 = (mshtml.IHTMLDocument3)nativeObject;
		mIHTMLDocument4 = (mshtml.IHTMLDocument4)nativeObject;
		mIHTMLDocument5 = (mshtml.IHTMLDocument5)nativeObject;
		mCachedUrl = this.FormatUrl(mIHTMLDocument2.url);
		mCachedTitle = mIHTMLDocument2.title;
		mDocumentId = InternetExplorerTranslatorDocumentHelper.GetDocumentId(nativeObject);

		base.Initialize(adapter, process, server, browser, this, nativeObject);

		object nativeWindow = GetWindow();
		mWindow = (HtmlWindow)TargetContainer.CreateTarget(typeof(HtmlWindow));
		mWindow.Initialize(Adapter, Process, InternetExplorerServer, Browser, this, nativeWindow);

		
		mScriptObject = (mshtml.IHTMLWindow2)nativeWindow;
		server.GotFocus += server_GotFocus;
		server.LostFocus += server_LostFocus;
		this.mGotFocusTime = Environment.TickCount;

		//Notify the UWA adapter, if it is the one currently running, that we have just created an HtmlDocument.
		if (Adapter is IUniversalWebAdapter uwa)
			uwa.NotifyDocumentCreated((RaltaRix.Adapters.Windows.IHtmlDocumentTarget)this);

		TraceDocumentDetails();
	}

	private object GetWindow()
	{
		object window;
		var iid = typeof(mshtml.IHTMLWindow2).GUID;
		var sp = (NativeInterfaces.IServiceProvider)NativeDocument;
		try
		{
			sp.QueryService(ref iid, ref iid, out window);
		}
		catch (Exception ex)
		{
			var values = new NameValueCollection {
				{ "Description", "QueryService Failed, Trying Parent Window. This can be expected for some documents." }
			};
			Diagnostic.PublishException(ex, values);
			window = NativeDocument2.parentWindow;
		}
		if ( window == null )
			throw new HtmlWindowUnavailableException();
		return window;
	}

	private void RefreshScriptObject()
	{
		object window = GetWindow();
		mScriptObject = (mshtml.IHTMLWindow2) window;
	}

	public void TraceDocumentDetails()
	{
		Diagnostic.TraceInfo(TraceCategory.WEB, string.Format("{0}.{1} - Initialized - Document ID: {2:X}, Ready State: {3}, Browser:{4}", nameof(HtmlDocument), "TraceDocumentDetails", mDocumentId, ReadyState, Browser));
		try
		{
			var url = $"{nameof(HtmlDocument)}.{"TraceDocumentDetails"} - Initialized - URL: {this.Url}";
			Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, url);
		}
		catch ( Exception ex )
		{
			Diagnostic.TraceVerbose(
				TraceCategory.WEB, Adapter, null, string.Format(
					"{0}.{1} - Unable to get Url: {2}", nameof(HtmlDocument), "TraceDocumentDetails", ex
				)
			);
		}

		var source = string.Empty;
		try
		{
			var logLevel = TraceLevel.Info;
			if ( Diagnostic.LogLevels.TryGetValue(TraceCategory.WEB, out logLevel) )
				if ( logLevel == TraceLevel.Verbose )
					source = this.Source;

			var s = $"{nameof(HtmlDocument)}.{"TraceDocumentDetails"} - Initialized - Source: {source}";
			Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, s);
		}
		catch ( Exception ex )
		{
			Diagnostic.TraceVerbose(
				TraceCategory.WEB, Adapter, null, string.Format(
					"{0}.{1} - Unable to get Source: {2}", nameof(HtmlDocument), "TraceDocumentDetails", ex
				)
			);
		}
	}

	/// <summary>
	/// Starts generic events for this document if they are not started yet.
	/// </summary>
	public override void InitializeGenericEvents()
	{
		if (mGenericEventsInitialized)
		{
			Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null,
				string.Format("HtmlDocument.InitializeGenericEvents: Generic events already initialized for this document"));
			return;
		}

		try
		{
			if (!mScriptInjected)
				throw new InvalidOperationException("Cannot utilize generic events when EnableMatchInProcess is false.");

			mEventDataService = GetService(typeof(IEventDataService)) as IEventDataService;
			if (mEventDataService == null)
				throw new ServiceNotAvailableException(typeof(IEventDataService));

			mGenericEventsInitialized = true;
			InvokeScript("raltarix_InitializeGenericEvents", new object[] { mProxy, mObjectPrefix });
		}
		catch (Exception ex)
		{
			mGenericEventsInitialized = false;
			((IAdapter)this.Adapter).RaiseException((RaltaRix.Design.IDesignComponent)this.Adapter, ex);
		}
	}
	#endregion

	#region Public Methods

	public HtmlElement CreateElementByTagName(string elementTag)
	{
		if ( Process.InvokeRequired )
		{
			if ( mCreateElementByTagNameDelegate == null )
				mCreateElementByTagNameDelegate = CreateElementByTagName;

			return Process.Invoke(mCreateElementByTagNameDelegate, new object[] { elementTag }) as HtmlElement;
		}
		try
		{
			var nativeElement = NativeDocument2.createElement(elementTag);
			return nativeElement == null ? null : CreateElement(nativeElement);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	public void ExecCommand(string command, bool showUI, object value)
	{
		NativeDocument2.execCommand(command, showUI, value);
	}

	public void Focus()
	{
		NativeDocument4.focus();
	}

	public HtmlElement GetElementById(string id)
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetElementByIdDelegate == null )
				mGetElementByIdDelegate = GetElementById;
			return Process.Invoke(mGetElementByIdDelegate, new object[] { id }) as HtmlElement;
		}
		try
		{
			var nativeElement = NativeDocument3.getElementById(id);
			return nativeElement == null ? null : CreateElement(nativeElement);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	public HtmlElementCollection GetElementsByIdAndTagName(string id, string tagName, bool useCache)
	{
		if (Process.InvokeRequired)
		{
			if (mGetElementsByIdAndTagNameDelegate == null)
				mGetElementsByIdAndTagNameDelegate = GetElementsByIdAndTagName;

			return Process.Invoke(mGetElementsByIdAndTagNameDelegate, new object[] { id, tagName, useCache }) as HtmlElementCollection;
		}

		var elements = GetElementsByTagName(tagName, useCache);
		var list = new List<HtmlElement>();
		foreach (HtmlElement e in elements)
		{
			if (e.Id == id && !list.Contains(e))
				list.Add(e);
		}

		return new HtmlElementCollection(list.ToArray());
	}

	public HtmlElement GetElementFromPoint(Point p)
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetElementFromPointDelegate == null )
				mGetElementFromPointDelegate = GetElementFromPoint;
			return Process.Invoke(mGetElementFromPointDelegate, new object[] { p }) as HtmlElement;
		}
		try
		{
			var nativeElement = NativeDocument2.elementFromPoint(p.X, p.Y);
			return nativeElement == null ? null : CreateElement(nativeElement);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	public HtmlElementCollection GetElementsByTagName(string tagName)
	{
		return GetElementsByTagName(tagName, false);
	}

	/// <summary>
	/// Returns the elements with the given tag name.  When useCache is set, a cached collection is returned
	/// unless it has been invalidated.
	/// </summary>
	/// <param name="tagName"></param>
	/// <param name="useCache"></param>
	/// <returns></returns>
	public HtmlElementCollection GetElementsByTagName(string tagName, bool useCache)
	{
		if (Process.InvokeRequired)
		{
			if (mGetElementsByTagNameDelegate == null)
				mGetElementsByTagNameDelegate = GetElementsByTagName;

			return Process.Invoke(mGetElementsByTagNameDelegate, new object[] { tagName, useCache }) as HtmlElementCollection;
		}

		HtmlElementCache collection = null;
		if (tagName != null)
		{
			tagName = tagName.ToUpper().Trim();
			lock (mElementCollectionHash)
			{
				if ( useCache )
				{
					this.mElementCollectionHash.TryGetValue(tagName, out collection);
					if ((collection != null) && (collection.Invalidated))
						collection = null;
				}

				if (collection == null)
				{
					try
					{
						var nativeCollections = this.NativeDocument3.getElementsByTagName(tagName);

						if (nativeCollections != null)
							collection = new HtmlElementCache(Document, nativeCollections);

						if ((collection == null) || (collection.Count == 0))
						{
							nativeCollections = this.NativeDocument3.getElementsByTagName(tagName.ToLower().Trim());
							if (nativeCollections != null)
								collection = new HtmlElementCache(Document, nativeCollections);
							else
								collection = new HtmlElementCache();
						}
					}
					catch (Exception ex)
					{
						if (WebAdapter.IsIgnorableWebException(ex))
						{
							Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, 
								$@"WebBaseControl.Attach: {ex.GetType().Name} occurred for control '{Name}'; skipping control");
							Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
							collection = new HtmlElementCache();
						}
						else
						{
							Diagnostic.PublishException(ex);
							throw;
						}
					}

					this.mElementCollectionHash[tagName] = collection;
				}
			}
		}

		return collection;
	}

	public void Write(string text)
	{
		NativeDocument2.write(text);
	}

	#endregion

	#region CreateElement

	/// <summary>
	/// Create an HtmlElement corresponding to the given native object.
	/// If an HtmlElement has already been created for that object, it
	/// is returned.  The returned element's type corresponds to the
	/// native object's type.
	/// </summary>
	/// <param name="nativeObject">the native mshtml object for which to create an HtmlElement</param>
	/// <returns>the HtmlElement</returns>
	public HtmlElement CreateElement(mshtml.IHTMLElement nativeObject)
	{
		if (Process.InvokeRequired)
		{
			if (mCreateElementDelegate == null)
				mCreateElementDelegate = CreateElement;

			return Process.Invoke(mCreateElementDelegate, new object[] { nativeObject }) as HtmlElement;
		}

		try
		{
			var pointer = new HtmlNativePointer(nativeObject);
			HtmlElement element;

			lock (mElementHash)
			{
				mElementHash.TryGetValue(pointer, out element);
			}

			if (element == null)
			{
				Type elementType = typeof(HtmlElement);
				string tagName = nativeObject.tagName.ToUpper();

				#region switch
				switch (tagName)
				{
                    case "A":
                        if (nativeObject is mshtml.IHTMLAnchorElement)
                        {
                            elementType = typeof(HtmlAnchorElement);
                        }
                        break;

                    case "AREA":
                        if (nativeObject is mshtml.IHTMLAreaElement)
                        {
                            elementType = typeof(HtmlAreaElement);
                        }
                        break;

                    case "BUTTON":
                        if (nativeObject is mshtml.IHTMLButtonElement)
                        {
                            elementType = typeof(HtmlButtonElement);
                        }
                        break;

                    case "FORM":
                        if (nativeObject is mshtml.IHTMLFormElement)
                        {
                            elementType = typeof(HtmlFormElement);
                        }
                        break;

                    case "IFRAME":
                    case "FRAME":
                        if (nativeObject is mshtml.IHTMLFrameBase)
                        {
                            elementType = typeof(HtmlFrameElement);
                        }
                        break;

                    case "FRAMESET":
                        if (nativeObject is mshtml.IHTMLFrameSetElement)
                        {
                            elementType = typeof(HtmlFrameSetElement);
                        }
                        break;

                    case "IMG":
                        if (nativeObject is mshtml.IHTMLImgElement)
                        {
                            elementType = typeof(HtmlImageElement);
                        }
                        break;

            case "INPUT":
              var nativeInputElement = new HtmlInputElementWrapper(nativeObject as mshtml.IHTMLInputElement);

              // Wrapper usage forced by Change Request 24935.0
              if (nativeInputElement.Element != null)
              {
                switch (nativeInputElement.type)
                {
                  case "text":
                  case "date":
                  case "time":
                  case "week":
                  case "color":
                  case "email":
                  case "month":
                  case "range":
                  case "datetime":
                  case "datetime-local":
                  case "number":
                  case "search":
                  case "tel":
                  case "url":
                    {
                      elementType = typeof(HtmlInputTextElement);
                      break;
                    }

                  case "button":
                    {
                      elementType = typeof(HtmlInputButtonElement);
                      break;
                    }

                  case "hidden":
                    {
                      elementType = typeof(HtmlInputHiddenElement);
                      break;
                    }

                  case "password":
                    {
                      elementType = typeof(HtmlInputPasswordElement);
                      break;
                    }

                  case "radio":
                    {
                      elementType = typeof(HtmlInputRadioElement);
                      break;
                    }

                  case "checkbox":
                    {
                      elementType = typeof(HtmlInputCheckBoxElement);
                      break;
                    }

                  case "submit":
                    {
                      elementType = typeof(HtmlInputSubmitElement);
                      break;
                    }

                  case "image":
                    {
                      elementType = typeof(HtmlInputImageElement);
                      break;
                    }

                  case "reset":
                    {
                      elementType = typeof(HtmlInputResetElement);
                      break;
                    }

                  case "file":
                    {
                      elementType = typeof(HtmlInputFileElement);
                      break;
                    }

                  default:
                    {
                      elementType = typeof(HtmlInputElement);
                      break;
                    }
                }
              }
              break;


            case "MAP":
                        if (nativeObject is mshtml.IHTMLMapElement)
                        {
                            elementType = typeof(HtmlMapElement);
                        }
                        break;

                    case "APPLET":
                    case "OBJECT":
                        if (nativeObject is mshtml.IHTMLObjectElement)
                        {
                            elementType = typeof(HtmlObjectElement);
                        }
                        break;

                    case "EMBED":
                        if (nativeObject is mshtml.IHTMLEmbedElement)
                        {
                            elementType = typeof(HtmlEmbedElement);
                        }
                        break;

                    case "OPTION":
                        if (nativeObject is mshtml.IHTMLOptionElement)
                        {
                            elementType = typeof(HtmlOptionElement);
                        }
                        break;

                    case "SELECT":
                        var nativeSelectElement = nativeObject as mshtml.IHTMLSelectElement;
                        if (nativeSelectElement != null)
                        {
                            if (nativeSelectElement.size <= 1)
                            {
                                elementType = typeof(HtmlSelectComboBoxElement);
                            }
                            else
                            {
                                elementType = typeof(HtmlSelectListBoxElement);
                            }
                        }
                        break;

                    case "TD":
                        if (nativeObject is mshtml.IHTMLTableCell)
                        {
                            elementType = typeof(HtmlTableCellElement);
                        }
                        break;

                    case "TH":
                        if (nativeObject is mshtml.IHTMLTableCell)
                        {
                            elementType = typeof(HtmlTableHeadCellElement);
                        }
                        break;

                    case "TR":
                        if (nativeObject is mshtml.IHTMLTableRow)
                        {
                            elementType = typeof(HtmlTableRowElement);
                        }
                        break;

                    case "TABLE":
                        if (nativeObject is mshtml.IHTMLTable)
                        {
                            elementType = typeof(HtmlTableElement);
                        }
                        break;

                    case "TEXTAREA":
                        if (nativeObject is mshtml.IHTMLTextAreaElement)
                        {
                            elementType = typeof(HtmlTextAreaElement);
                        }
                        break;
                }
				#endregion

				element = (HtmlElement)TargetContainer.CreateTarget(elementType);

				lock (mElementHash)
				{
					mElementHash.Add(pointer, element);
				}

				element.Initialize(Adapter, Process, InternetExplorerServer, Browser, this, nativeObject);
				element.SignalInitialized();

				//Now validate the pointer, and check if it casts right or not
				//This might cause us to want to reform the element.
				var castElement = Process.CreateTarget(typeof(HtmlElement), element) as HtmlElement;
				if (castElement != null)
				{
					//Check the pointer - if it is different, we need to wack the original instance from the table
					//and replace the original element pointer with the new one.
					var newPointer = new HtmlNativePointer(castElement.NativeElement.Element);
					lock (mElementHash)
					{
						if (newPointer != pointer)
						{
							mElementHash.Remove(pointer);
							pointer = newPointer;
						}
						mElementHash[pointer] = castElement;
					}

					//Now dispose the backup instance, which is really our original instance
					TargetContainer.Remove(element);
					element.DisposeWithoutDisconnecting();
					element = castElement;
				}
			}

			return element;
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	#endregion

	#region Property Bag

	public bool HasProperty(string propertyName)
	{
		return this.mPropertyBag.ContainsKey(propertyName);
	}

	public T GetProperty<T>(string propertyName)
	{
		return (T)this.mPropertyBag[propertyName];
	}

	public void SetProperty<T>(string propertyName, T value)
	{
		this.mPropertyBag[propertyName] = value;
	}
	#endregion

	public void ActivateLegacyBrowserTab(IAdapter adapter, bool error)
	{
		((WindowsAdapterBase)adapter).ActivateLegacyBrowserTab(this, error);
	}

	public Uri UriFromString(string s)
	{
		Uri uri = null;
		if (s != null)
		{
			uri = new Uri(Url, s);
		}
		return uri;
	}

	public string StringFromUri(Uri uri)
	{
		string s = null;
		if (uri != null)
		{
			s = uri.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped);
		}
		return s;
	}

	/// <summary>
	/// Try to find the HtmlElement corresponding to the given native object.
	/// </summary>
	/// <param name="nativeObject"></param>
	/// <param name="element"></param>
	/// <returns></returns>
	public bool TryGetTarget(mshtml.IHTMLElement nativeObject, out HtmlElement element)
	{
		var pointer = new HtmlNativePointer(nativeObject);
		lock (mElementHash)
		{
			return mElementHash.TryGetValue(pointer, out element);
		}
	}

	#region Color Conversions

	public static Color ColorFromObject(object o)
	{
		var color = Color.Empty;
		if ( o is string )
		{
			var colorName = ((string) o).Trim();
			if ( colorName.StartsWith("#") && colorName.Length == 7 )
			{
				// For the color to be in this format like #RRGGBB, it is actually the color values
				try
				{
					color = Color.FromArgb(
						Int32.Parse(colorName.Substring(1, 2), NumberStyles.HexNumber,
							CultureInfo.InvariantCulture), Int32.Parse(
								colorName.Substring(3, 2), NumberStyles.HexNumber,
								CultureInfo.InvariantCulture), Int32.Parse(
								colorName.Substring(5, 2), NumberStyles.HexNumber,
								CultureInfo.InvariantCulture));
				}
				catch
				{
					color = Color.Empty;
				}
			}
			else
			{
				try
				{
					color = Color.FromName(colorName);
				}
				catch
				{
					color = Color.Empty;
				}
			}
		}

		if (o is int)
		{
			try
			{
				var rgb = (int)o;
				color = Color.FromArgb(255, Color.FromArgb(rgb));
			}
			catch
			{
				color = Color.Empty;
			}
		}
		
		return color;
	}

	public static int ColorToInteger(Color color)
	{
		return (color.R << 16) | (color.G << 8) | color.B;
	}

	#endregion

	#region Targets

	[EditorBrowsable(EditorBrowsableState.Never)]
	public ICollection GetTargets(IControl control)
	{
		HtmlElementCollection elements = null;
		var webControl = control as RaltaRix.Adapters.Web.Controls.WebControl;
		if (webControl != null)
		{
			if (control is IWebTargetProvider)
			{
				var targets = ((IWebTargetProvider)control).GetTargets(this);
				if (targets != null)
					return targets;
			}

			if (webControl.TagName != null)
			{
				if (webControl.UseElementId && !string.IsNullOrEmpty(webControl.ElementId))
				{
					if (Site.DesignMode)
					{
						elements = GetElementsByIdAndTagName(webControl.ElementId, webControl.TagName, true);
					}
					else
					{
						var element = GetElementById(webControl.ElementId);
						if (element != null && element.TagName == webControl.TagName)
							elements = new HtmlElementCollection(new HtmlElement[] { element });
					}
				}
				else
				{
					elements = GetElementsByTagName(webControl.TagName);
				}
			}
		}
		return elements;
	}

	[EditorBrowsable(EditorBrowsableState.Never)]
	public virtual ICollection GetTargets(IControl control, out GetTargetsWarning warning)
	{
		var webControl = control as RaltaRix.Adapters.Web.Controls.WebControl;
		if (webControl != null && webControl.UseElementId)
			warning = HtmlElement.CreateDisableUseElementIdWarning(webControl);
		else
			warning = null;
		return GetTargets(control);
	}

	[Browsable(false)]
	public string UrlString
	{
		get { return Url.ToString(); }
	}

	/// <summary>
	/// Gets the outermost document that contains this document through frames.
	/// </summary>
	[Browsable(false)]
	public RaltaRix.Adapters.Windows.IHtmlDocumentTarget TopLevelDocument
	{
		get
		{
			RaltaRix.Adapters.Windows.IHtmlDocumentTarget document = this;
			var parent = ((ITarget)document).ParentTarget;
			while (parent != null)
			{
				var browser = parent as HtmlBrowser;
				if (browser == null)
					break;

				RaltaRix.Adapters.Windows.IHtmlDocumentTarget frameDocument = browser.FrameElement?.Document;
				if (frameDocument == null)
					break;

				document = frameDocument;
				parent = ((ITarget)frameDocument).ParentTarget;
			}
			return document;
		}
	}

	[Browsable(false)]
	public override IWindowsAdapter Adapter
	{
		get { return base.Adapter; }
	}

	[Browsable(false)]
	public uint DocumentId
	{
		get { return mDocumentId; }
	}

	[Browsable(false)]
	public bool IsUWA
	{
		get { return false; }
	}

	public Rectangle CalculateRectangle()
	{
		return Body.CalculateRectangle();
	}

	/// <summary>
	/// Publishes a generic event raised by the injected script.  The data holds the event name, object ID,
	/// native type, ID, name, text, value and document HTML, in that order.
	/// </summary>
	public void HandleGenericEvent(object[] data)
	{
		if (mEventDataService == null)
			return;

		try
		{
			var eventData = new EventDataArgs(data[0] as string, Torrovio.RaltaRix.EventSource.Adapter, DateTime.Now, TimeZoneInfo.Local);
			eventData.AddData(EventMetadataInstance.Create("AdapterName", EventMetadataType.Attribute, mAdapterName));
			eventData.AddData(EventMetadataInstance.Create("ProcessObjectId", EventMetadataType.Metadata, ProcessObjectId));
			eventData.AddData(EventMetadataInstance.Create("RootProcessObjectId", EventMetadataType.Metadata, RootProcessObjectId));
			eventData.AddData(EventMetadataInstance.Create("RootWindowObjectId", EventMetadataType.Metadata, RootWindowObjectId));
			eventData.AddData(EventMetadataInstance.Create("ParentObjectId", EventMetadataType.Metadata, mObjectId));
			eventData.AddData(EventMetadataInstance.Create("ObjectId", EventMetadataType.Metadata, data[1] as string));
			eventData.AddData(EventMetadataInstance.Create("NativeType", EventMetadataType.Attribute, data[2] as string));
			eventData.AddData(EventMetadataInstance.Create("Id", EventMetadataType.Attribute, data[3] as string));
			eventData.AddData(EventMetadataInstance.Create("Name", EventMetadataType.Attribute, data[4] as string));
			eventData.AddData(EventMetadataInstance.Create("Text", EventMetadataType.Attribute, data[5] as string));
			eventData.AddData(EventMetadataInstance.Create("Value", EventMetadataType.Attribute, data[6] as string));
			eventData.AddData(EventMetadataInstance.Create("DocumentHtml", EventMetadataType.Metadata, data[7] as string));
			eventData.AddData(EventMetadataInstance.Create("url", EventMetadataType.Attribute, mCachedUrl.ToString()));
			eventData.AddData(EventMetadataInstance.Create("url_title", EventMetadataType.Attribute, mCachedTitle));
			mEventDataService.OnEventDataOccurred(this, eventData);
		}
		catch (Exception ex)
		{
			Diagnostic.PublishException(ex);
		}
	}

	#endregion

	#region HtmlObject overrides

	/// <summary>
	/// Attaches the given event proxy to the native document event.
	/// </summary>
	/// <param name="name"></param>
	/// <param name="proxy"></param>
	protected override void AttachEvent(string name, HtmlObjectEventProxy proxy)
	{
		NativeDocument3.attachEvent(name, proxy);
	}
	
	protected override void DetachEvent(string name, HtmlObjectEventProxy proxy)
	{
		var isQuitting = InternetExplorerServer != null && InternetExplorerServer.Browser != null && InternetExplorerServer.Browser.IsQuitting;
		if (!isQuitting)
			NativeDocument3.detachEvent(name, proxy);
	}

	public override void Attach(IControl control)
	{
		base.Attach(control);

		//If the server currently has focus, restart the focus time
		if (InternetExplorerServer != null && InternetExplorerServer.GetFocused())
			mGotFocusTime = Environment.TickCount;
	}

	public override void Detach()
	{
		if (InternetExplorerServer != null && InternetExplorerServer.GetFocused())
			FireDocumentLostFocus();
		mLoadedType = DocumentLoadedType.None;
		base.Detach();
	}

	protected override void Dispose(bool disposing, bool disconnect)
	{
		if (mIsDisposing || IsDisposed)
			return;

		Diagnostic.TraceVerbose(TraceCategory.WEB, $"HtmlDocument.Dispose - mDocuemntId:{this.DocumentIdAsString}, disposing:{disposing}, disconnect:{disconnect}");
		if (disposing)
		{
			lock (SyncRoot)
			{
				if (IsDisposed)
					return;

				mIsDisposing = true;
				lock (mPendingElementChangeLock)
				{
					mIdleTimer.Idle -= IdleTimerElapsedEventHandler;
					mIdleTimer.Dispose();
					mIdleTimer = null;
					mPendingChanges = HtmlDocumentPendingChangeType.None;
				}

				((InternetExplorerServer)InternetExplorerServer).GotFocus -= server_GotFocus;
				((InternetExplorerServer)InternetExplorerServer).LostFocus -= server_LostFocus;
				if (InternetExplorerServer.GetFocused(1000))
					FireDocumentLostFocus();

				DisconnectEvents();

				//Detach the host control so it is informed that its document is going away.
				if ( Control != null )
					Control.Detach();

				UnloadElements();

				if ( mWindow != null )
					mWindow.Dispose();

				mIHTMLDocument = null;
				mIHTMLDocument2 = null;
				mIHTMLDocument3 = null;
				mIHTMLDocument4 = null;
				mIHTMLDocument5 = null;
				mJavaScriptFunctions = null;

				base.Dispose(true, disconnect);

				mIsDisposing = false;
			}
		}
		else
			base.Dispose(false, disconnect);

		Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, $"HtmlDocument.Dispose - Document Disposed, ID : {mDocumentId:X}");
	}

	#endregion

	#region Private Methods

	#region GetCollections

	protected virtual HtmlElementCollection GetAll()
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetAllDelegate == null )
				mGetAllDelegate = GetAll;
			return Process.Invoke(mGetAllDelegate, null) as HtmlElementCollection;
		}

		try
		{
			var nativeCollection = NativeDocument2.all;
			return nativeCollection == null ? new HtmlElementCollection() : new HtmlElementCollection(this, nativeCollection);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	protected virtual HtmlElementCollection GetLinks()
	{									 
		if ( Process.InvokeRequired )
		{
			if ( mGetLinksDelegate == null )
				mGetLinksDelegate = GetLinks;
			return Process.Invoke(mGetLinksDelegate, null) as HtmlElementCollection;
		}
		try
		{
			var nativeCollection = NativeDocument2.links;
			return nativeCollection == null ? new HtmlElementCollection() : new HtmlElementCollection(this, nativeCollection);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	protected virtual HtmlElementCollection GetForms()
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetFormsDelegate == null )
				mGetFormsDelegate = GetForms;
			return Process.Invoke(mGetFormsDelegate, null) as HtmlElementCollection;
		}
		// Change request 21666 - InvalidComObjectException
		var nativeCollection = NativeDocument2.forms;
		return nativeCollection == null
		       	? new HtmlElementCollection()
		       	: new HtmlElementCollection(this, nativeCollection);
	}

	protected virtual HtmlElementCollection GetFrames()
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetFramesDelegate == null )
				mGetFramesDelegate = GetFrames;
			return Process.Invoke(mGetFramesDelegate, null) as HtmlElementCollection;
		}

		try
		{
			var htmlElementCollection = default(HtmlElementCollection);

			if (Body == null)
			{
				htmlElementCollection = GetElementsByTagName("FRAME");
			}
			else
			{
				var jsInjectionSucceeded = false;
				if (Adapter.IgnoreJavaScriptFrames)
				{
					try
					{
						if (mJavaScriptRaltaRixGetElementsByTag == null)
						{
							var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(JAVA_SCRIPT_RALTARIXGETELEMENTSBYTAG);
							if (stream != null)
							{
								using (var reader = new StreamReader(stream))
								{
									mJavaScriptRaltaRixGetElementsByTag = reader.ReadToEnd();
								}
							}
						}

						if (mJavaScriptRaltaRixGetElementsByTag != null)
						{
							ExecuteScript(mJavaScriptRaltaRixGetElementsByTag, "JavaScript");
							//First try to get iFrames
							var allFrames = InvokeScript(
                                "RaltaRixGetElementsByTag", new object[] { "IFRAME" }) as object[];
							if ((allFrames != null) && (allFrames.Length == 1))
							{
								jsInjectionSucceeded = true;
								var allFrames2 = allFrames[0] as object[];
								if ((allFrames2 == null) || allFrames2.Length == 0)
								{
									allFrames = InvokeScript(
                                        "RaltaRixGetElementsByTag", new object[] { "FRAME" }) as object[];
									if ((allFrames != null) && (allFrames.Length == 1))
									{
										allFrames2 = allFrames[0] as object[];
									}
								}

								if (allFrames2 != null)
								{
									htmlElementCollection =
										new HtmlElementCollection(Document, allFrames2);
								}
							}
						}
					}
					catch (Exception ex)
					{
						//Use old mechanism if for some reason JScript method doesn't work
						jsInjectionSucceeded = false;
						Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, this,
							$@"HtmlDocument.GetFrames({this}) : Inject script failed due to exception: {ex.Message}");
					}
				}

				//Fall back on getting the frames through COM
				if (!jsInjectionSucceeded)
				{
					Diagnostic.TraceInfo(TraceCategory.WEB, this.Adapter, this,
						$@"HtmlDocument.GetFrames({this}) : Inject script failed. Falling back on processing all frames through COM.");
					htmlElementCollection = GetElementsByTagName("IFRAME");
					if (htmlElementCollection.Count <= 0)
						htmlElementCollection = GetElementsByTagName("FRAME");
				}
			}

			if (htmlElementCollection == null)
				htmlElementCollection = new HtmlElementCollection();

			Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, $@"HtmlDocument.GetFrames({this}) : Frame Count:{htmlElementCollection.Count}");

			return htmlElementCollection;
		}
		catch (Exception ex)
		{
			//We were throwing under some cases - IE6 frames loading - and we didn't want to, because we were failing to match a node just
			//because there were no frames on the document.

			if (WebAdapter.IsIgnorableWebException(ex))
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, "HtmlDocument.GetFrames : " + ex.GetType().Name + " occurred for document ID " + DocumentIdAsString);
				Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
				return new HtmlElementCollection();
			}
			else
			{
				Diagnostic.PublishException(ex);
				throw;
			}
		}
	}

	protected virtual HtmlElementCollection GetImages()
	{
		if ( Process.InvokeRequired )
		{
			if ( mGetImagesDelegate == null )
				mGetImagesDelegate = GetImages;
			return Process.Invoke(mGetImagesDelegate, null) as HtmlElementCollection;
		}

		try
		{
			var nativeCollection = NativeDocument2.images;
			return nativeCollection == null ? new HtmlElementCollection() : new HtmlElementCollection(this, nativeCollection);
		}
		catch ( Exception ex )
		{
			Diagnostic.PublishException(ex);
			throw;
		}
	}

	protected virtual HtmlElement GetActiveElement()
	{
		var element = default(HtmlElement);
		if ( Process.InvokeRequired )
		{
			if ( mGetActiveElementDelegate == null )
				mGetActiveElementDelegate = GetActiveElement;
			element = Process.Invoke(mGetActiveElementDelegate, null) as HtmlElement;
		}
		else
		{
			try
			{
				var nativeElement = NativeDocument2.activeElement;

				if ( nativeElement != null )
				{
					element = CreateElement(nativeElement);
				}
			}
			catch ( Exception ex )
			{
				Diagnostic.PublishException(ex);
				throw;
			}
		}
		return element;
	}

	#endregion

	protected virtual void RefreshBody()
	{
		if ( Process.InvokeRequired )
		{
			if ( mRefreshBodyDelegate == null )
				mRefreshBodyDelegate = RefreshBody;
			Process.Invoke(mRefreshBodyDelegate, null);
		}
		else
		{
			try
			{
				if ( !IsDisposed )
				{
					var nativeElement = NativeDocument2.body;
					if ( nativeElement != null )
						mBody = CreateElement(nativeElement);
				}
			}
			catch ( Exception ex )
			{
				Diagnostic.PublishException(ex);
				throw;
			}
		}
	}

	public virtual void UnloadElements()
	{
		lock (mElementCollectionHash)
		{
			mElementCollectionHash.Clear();
		}

		try
		{
			HtmlElement[] elements;
			lock (mElementHash)
			{
				elements = new HtmlElement[mElementHash.Count];
				mElementHash.Values.CopyTo(elements, 0);
				mElementHash.Clear();
			}

			foreach (var element in elements)
			{
				if (!element.IsDisposed)
					element.Dispose();
			}
		}
		catch (Exception ex)
		{
			var values = new NameValueCollection(4) {
				{"Exception Name", ex.GetType().Name},
				{"Document Id", DocumentIdAsString},
				{"Exception Location", "HtmlDocument.UnElements"},
				{"CR", "19014"}
			};
			Diagnostic.PublishException(ex, values);
			Diagnostic.TraceWarning("Exception occurred while unloading document from element.  This error will be ignored.");
			Diagnostic.TraceVerbose(ex.ToString());
		}
	}

	#region Document Change Processing

	public void HandleDocumentChange(HtmlDocumentPendingChangeType changeType, DateTime loadTime)
	{
		Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}), loadTime={loadTime:hh:mm:ss.fff} - Enter");
		lock (mPendingElementChangeLock)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}) - Entered Lock");
			if (mIdleTimer == null)
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}) - Timer Null");
				return;
			}

			if (changeType == HtmlDocumentPendingChangeType.DocumentLoaded && loadTime > mLoadTime)
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}), Updating loadTime from {mLoadTime:hh:mm:ss.fff} to {loadTime:hh:mm:ss.fff}");
				mLoadTime = loadTime;
			}

			//Start the timer for the first pending change, otherwise push the idle time out
			if (mPendingChanges == HtmlDocumentPendingChangeType.None)
				mIdleTimer.Enabled = true;
			else
				mIdleTimer.UpdateTimerState();

			mPendingChanges |= changeType;
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}) - Timer Updated");
		}
		Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].HandleDocumentChange({changeType}), loadTime={loadTime:hh:mm:ss.fff} - Exit");
	}

	private void IdleTimerElapsedEventHandler(object sender, EventArgs e)
	{
		Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, $"HtmlDocument({this}).IdleTimerElapsed, loadTime = {mLoadTime.ToString("hh:mm:ss.fff")} - Enter");
		if (IsDisposed || mIdleTimer == null)
		{
			Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, $"HtmlDocument({this}).IdleTimerElapsed - Not matching, Document is disposed or Idle Timer is null");
			return;
		}

		if (Adapter.IsStopping)
		{
			Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, $"HtmlDocument({this}).IdleTimerElapsed - Not matching, Adapter is stopping");
			return;
		}

		HtmlDocumentPendingChangeType pendingChanges;
		lock (mPendingElementChangeLock)
		{
			if (this.mIdleTimer == null)
				return;

			mIdleTimer.Enabled = false;
			pendingChanges = mPendingChanges;
			mPendingChanges = HtmlDocumentPendingChangeType.None;
		}

		Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, $"HtmlDocument({this}) : Handling element change events [{pendingChanges}] for document ID {this.DocumentIdAsString}, loadTime = {mLoadTime.ToString("hh:mm:ss.fff")}");
		RematchElements(pendingChanges);
		OnDocumentChanged();
	}
	
	private void RematchElements(HtmlDocumentPendingChangeType pendingChanges)
	{
		if (mRematchingElements)
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this.Control, "HtmlDocument.RematchElements: RematchElements currently running, will match again on next Idle");
			HandleDocumentChange(pendingChanges, DateTime.Now);
			return;
		}

		if (Process.InvokeRequired)
		{
			if (mRematchElementsDelegate == null)
				mRematchElementsDelegate = RematchElements;
			try
			{
				Process.BeginInvoke(mRematchElementsDelegate, new object[] { pendingChanges });
			}
			catch (Exception ex)
			{
				var changes = pendingChanges switch
				{
					HtmlDocumentPendingChangeType.DocumentLoaded => "DocumentLoaded",
					HtmlDocumentPendingChangeType.ElementAdded => "ElementAdded",
					HtmlDocumentPendingChangeType.ElementRemoved => "ElementRemoved",
					HtmlDocumentPendingChangeType.None => "None",
					_ => "UNKNOWN - enum changed"
				};

				var values = new NameValueCollection(6) {
					{"Exception Name", ex.GetType().Name},
					{"Document Id", DocumentIdAsString},
					{"Pending Changes", changes},
					{"CR", "19014"},
					{"Exception Location", "HtmlDocument.RematchElements"},
					{"Exception Info", "Invoking RematchElements on another thread"}
				};
				Diagnostic.PublishException(ex, values);
				throw;
			}
            return;
        }

		var startTime = DateTime.Now;
		ISuspendResumer suspender = null;
		try
		{
			suspender = SuspendInterrogation("Rematching in Progress", true, true);
			mRematchingElements = true;
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].RematchElements({pendingChanges}) - Enter");
			if (mIdleTimer != null && !IsDisposed && Control != null)
			{
				if ((pendingChanges & HtmlDocumentPendingChangeType.ElementRemoved) == HtmlDocumentPendingChangeType.ElementRemoved)
					DisposeRemovedElements();

				lock (mElementCollectionHash)
				{
					mElementCollectionHash.Clear();
				}

				if ((pendingChanges & HtmlDocumentPendingChangeType.ElementAdded) == HtmlDocumentPendingChangeType.ElementAdded)
					RematchUnmatchedHtmlElements(Control);
			}
		}
		catch (Exception ex)
		{
			if (WebAdapter.IsIgnorableWebException(ex))
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, "HtmlDocument.RematchElements : " + ex.GetType().Name + " occurred for document id " + DocumentIdAsString);
				Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, ex.ToString());
			}
			else
			{
				throw;
			}
		}
		finally
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, Control, $"HtmlDocument[{this}].RematchElements({pendingChanges}) - Exit ({(DateTime.Now - startTime).TotalMilliseconds} ms to execute)");
			mRematchingElements = false;
			if (suspender != null)
				suspender.Resume();
		}
	}

	private void DisposeRemovedElements()
	{
		var htmlElement = GetElementsByTagName("HTML")[0].NativeElement.Element;

		var elementsToDispose = new List<HtmlElement>();

		// Enumerate a copy of the element table so it cannot change while it is being enumerated.
		var elementHashCopy = new Dictionary<HtmlNativePointer, HtmlElement>(mElementHash);
		try
		{
			foreach (var element in elementHashCopy.Values)
			{
				var nativeElement = element.NativeElement.Element;

				var contained = htmlElement.contains(nativeElement);
				if (!contained)
					elementsToDispose.Add(element);
			}

			lock (mElementHash)
			{
				foreach (var element in elementsToDispose)
					mElementHash.Remove(element.Pointer);
			}
		}
		catch (Exception ex)
		{
			if (WebAdapter.IsIgnorableWebException(ex))
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, $@"HtmlDocument.DisposeRemovedElements : {ex.GetType().Name} occurred for document ID {DocumentIdAsString} when removing dead elements");
			}
			else
			{
				var values = new NameValueCollection(4) {
					{"Exception Name", ex.GetType().Name},
					{"Document Id", DocumentIdAsString},
					{"Exception Location", "HtmlDocument.DisposeRemovedElements when removing dead elements"},
					{"CR", "19014" }
				};
				Diagnostic.PublishException(ex, values);
				throw;
			}
		}

		foreach (var element in elementsToDispose)
		{
			try
			{
				if (element.IsAttached)
					element.Control.Detach();

				element.Dispose();
			}
			catch (Exception ex)
			{
				if (WebAdapter.IsIgnorableWebException(ex))
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, $@"HtmlDocument.DisposeRemovedElements : {ex.GetType().Name} occurred for document ID {DocumentIdAsString} when disposing removed element");
				}
				else
				{
					throw;
				}
			}
		}
	}

	private void RematchUnmatchedHtmlElements(IControl control)
	{
		//To handle the case where a child was matched to a node that has no document yet, we will also look at children pending this control's match
		foreach (IControl child in control.Controls)
		{
			try
			{
				//If we're matching a WebPage control, we never want to allow recursion
				if (child is RaltaRix.Adapters.Web.Controls.WebPage)
					continue;

				var explicitlyEvaluateChildren = false;
				var cloneableControl = child as ICloneableControl;
				var controlsToMatch = new List<IControl>();
				if (child.IsCreated)
				{
					controlsToMatch.Add(child);
					if (cloneableControl != null && cloneableControl.UseKeys)
					{
						explicitlyEvaluateChildren = true;
						controlsToMatch.AddRange(cloneableControl.Clones.ToArray());
					}
				}
				else
				{
					explicitlyEvaluateChildren = true;
				}

				if (explicitlyEvaluateChildren)
				{
					var matchControl = child as MatchControl;
					if (matchControl != null)
					{
						var matchingControls = new MatchControl[] { matchControl };
						var parentTarget = control.Target as ITargetProvider;
						if (parentTarget != null)
							MatchingService.MatchControls(matchingControls, parentTarget, false);
					}
				}

				if (child.Controls.Count > 0)
				{
					foreach (IControl controlToMatch in controlsToMatch)
					{
						var childIsCloned = false;
						var key = String.Empty;
						if (cloneableControl != null)
						{
							var clone = controlToMatch as ICloneableControl;
							if (clone.Prototype != null && clone != clone.Prototype)
								childIsCloned = true;

							key = clone.Key;
						}

						var s = String.Empty;
						if (cloneableControl == null)
						{
                            s = control.Name;
						}
						else
						{
							s = $@"{(childIsCloned ? "clone" : "prototype")} of {control.Name} [key={key}]";
						}

						Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this,
							$@"HtmlDocument.RematchUnmatchedHtmlElements: Attempting to match unmatched elements on children of {s} (which is currently matched)");

						RematchUnmatchedHtmlElements(controlToMatch);
					}
				}
			}
			catch (Exception ex)
			{
				if (WebAdapter.IsIgnorableWebException(ex))
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null, 
						$@"HtmlDocument.RematchUnmatchedHtmlElements : {ex.GetType().Name} occurred for control '{control}'; skipping control");
					Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
				}
				else
				{
					throw;
				}
			}
		}
	}

	private List<HtmlFrameElement> SafeGetListOfFrames()
	{
		var listOfFrames = new List<HtmlFrameElement>();
		try
		{
			foreach (HtmlFrameElement child in Frames)
			{
				listOfFrames.Add(child);
			}
		}
		catch (Exception exc)
		{
			if (WebAdapter.IsIgnorableWebException(exc))
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, null, "HtmlDocument.SafeGetListOfFrames : " + exc.GetType().Name + " occurred for document ID " + DocumentIdAsString);
				Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, exc.ToString());
			}
			else
			{
				throw;
			}
		}

		return listOfFrames;
	}

	private void InjectScript()
	{
		if (!Adapter.EnableMatchInProcess && !DesignMode)
            return;

		if (ScriptIsInjected)
			return;

		var script = JavaScriptFunctions;
		if (!String.IsNullOrEmpty(script))
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, $@"HtmlDocument[{mDocumentId}].InjectScript() - Executing script.");
			ExecuteScript(script, "javascript");
		}

		mScriptInjected = true;
	}

	private bool ScriptIsInjected
	{
		get
		{
            bool injected = false;

            if (Adapter.EnableMatchInProcess || DesignMode)
            {

			    try
			    {
				    ExecuteScript(@"
							if(typeof(validate_raltarix) == 'undefined')
							{
								var validate_raltarix = function()
								{
									if(typeof(raltarix) != 'undefined')
										return true;	//Injected
									return false;
								}
							}
							", "javascript");

				    injected = (bool) InvokeScript("validate_raltarix", null);
			    }
			    catch (Exception ex)
			    {
				    Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, this, $"HtmlDocument.ScriptIsInjected({this}) - Exception checking for script. Ex:{ex.Message}");
			    }
            }

			return injected;
		}
	}

	#region OnDocumentLoaded / FireDocumentLoaded
	private void OnDocumentChanged()
	{
		FireEvent(DocumentChangedEvent, EventArgs.Empty);
	}

	#endregion
	#endregion
	#region FireDocumentLostFocus

	private void server_LostFocus(object sender, EventArgs e)
	{
		FireDocumentLostFocus();
	}

	private void server_GotFocus(object sender, EventArgs e)
	{
		mGotFocusTime = Environment.TickCount;
	}

	public void FireDocumentLostFocus()
	{
		mDuration = Environment.TickCount - this.mGotFocusTime;

		if ( mDuration >= 0 )
		{
			var key = (Control is IMatchControl) ? ((IMatchControl)Control).Key : null;
			var documentFocusEventHandlerArgs = new HtmlDocumentFocusEventHandlerArgs(mDuration, mCachedTitle, mCachedUrl.ToString(), key);
			FireEvent(PageLostFocusEvent, documentFocusEventHandlerArgs);
		}
		this.mGotFocusTime = int.MaxValue;
	}

	#endregion
	#region ToString
	public override string ToString()
	{
		if ( mDocumentId != 0 )
		{
			return "HtmlDocument(id:" + DocumentIdAsString + ", window:" + WindowHelper.HwndToString(WindowHandle) + ")";
		}
		return base.ToString();
	}

	#endregion

	#region ScriptInvocation

	private delegate object InvokeScriptInternalDelegate(string scriptName, object[] arguments, bool fallback);

	public object InvokeScript(string function, params object[] arguments)
	{
		return InvokeScriptInternal(function, arguments, false);
	}

	public object InvokeRaltaRixScript(string function, object[] arguments)
	{
		return InvokeScriptInternal(function, arguments, true);
	}

	private object InvokeScriptInternal(string function, object[] arguments, bool fallback)
	{
		if ( Process.InvokeRequired )
		{
			if ( mInvokeScriptInternalDelegate == null )
				mInvokeScriptInternalDelegate = InvokeScriptInternal;
			return Process.Invoke(mInvokeScriptInternalDelegate, new object[] { function, arguments, fallback });
		}

		try
		{
			if ( !mScriptInjected && !mScriptInjecting )
			{
				Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, null, $"HtmlDocument[{mDocumentId}].InvokeScriptInternal({function}) - Attempting to inject script for the first time.");

				mScriptInjecting = true;
				InjectScript();
				mScriptInjecting = false;
			}

			return mScriptObject.GetType().InvokeMember(
				function, BindingFlags.InvokeMethod, null, mScriptObject, arguments);
		}
		catch ( Exception ex )
		{
			mScriptInjecting = false;
			Diagnostic.PublishException(ex);
			if ( !fallback )
				throw;

			if ( ex is TargetInvocationException )
				ex = ex.InnerException;

			var comException = ex as COMException;
			if ( comException == null )
				throw;
			if ( comException.ErrorCode != DISP_E_UNKNOWNNAME )
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, $"HtmlDocument[{mDocumentId}].InvokeScriptInternal({function}) - Attempting refresh.");
				RefreshScriptObject();
			}
			Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, $"HtmlDocument[{mDocumentId}].InvokeScriptInternal({function}) - Attempting inject.");
			InjectScript();
			return mScriptObject.GetType().InvokeMember(
				function, BindingFlags.InvokeMethod, null, mScriptObject, arguments);
		}
	}
	#endregion

	public void ExecuteScript(string script, string language)
	{
		Window.ExecuteScript(script, language);
	}
	#endregion

	#region Resolve Parent
	/// <summary>
	/// Raises the ResolveParent event so its subscriber can resolve the parent of the given element.
	/// Returns null when there is no subscriber.
	/// </summary>
	/// <param name="target"></param>
	/// <returns></returns>
	public ITarget ResolveParent(HtmlElement target)
	{
		if (target == null)
			throw new ArgumentNullException("target");

		if (this.ResolveParentEvent != null)
		{
			var resolveParentEventArgs = new ResolveParentEventArgs(target);
			ResolveParentEvent(this, resolveParentEventArgs);
			return resolveParentEventArgs.ParentTarget;
		}

		return null;
	}

	public void SubscribeResolveParent(ResolveParentDelegate resolveParentMethod)
	{
		if (resolveParentMethod == null)
			throw new ArgumentNullException("resolveParentMethod");

		if (this.ResolveParentEvent != null)
			throw new BaseApplicationException("Only one subscriber is permitted for the ResolveParent event");

		ResolveParentEvent += resolveParentMethod;
	}
	#endregion
	}
}
