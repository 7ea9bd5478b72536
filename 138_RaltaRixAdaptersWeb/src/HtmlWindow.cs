/*
 * Wraps a browser window's native COM object, exposing its name, status text, screen position and
 * URL, and passes alert, confirm, prompt, navigation, focus, moving, resizing, scrolling and
 * script calls on to it. Initialize casts the native object to both IHTMLWindow2 and IHTMLWindow3
 * and keeps the two references, which Dispose clears. Each call into the native window first calls
 * Application.OleRequired, so OLE is set up on the calling thread. Native event attachment is
 * refused, and handlers are only stored in the Events list.
 */
namespace RaltaRix.Adapters.Web
{
	#region Using Directives

	using System;
	
	
	using System.ComponentModel;
	using System.Drawing;
	using System.Threading;
	using System.Windows.Forms;
	using RaltaRix.Adapters.Windows;
	using RaltaRix.Design;

	using Torrovio.Exceptions;
    using mshtml;

    #endregion

    [ToolboxItem(false)]
	public class HtmlWindow:
		HtmlObject
	{
		#region Construction

		public HtmlWindow():
			base()
		{
			// Interlocked.Increment on the shared static counter gives each instance a distinct id
			// even when windows are created on several threads; the first window gets
			// "HTMLWindow:1", the next "HTMLWindow:2".
			mObjectId = "HTMLWindow:" + Interlocked.Increment(ref sNextObjectId);
		}

		#endregion

		#region Public Properties

		[Browsable(false)]
		public IHTMLWindow2 NativeWindow2 
		{
			get 
            {
                // Throws ObjectDisposedException once disposed rather than handing out the
                // reference, which Dispose has set to null.
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mNativeWindow2;
			}
		}

        [Browsable(false)]
        public IHTMLWindow3 NativeWindow3
        {
            get
            {
                if (IsDisposed)
                    throw new ObjectDisposedException(GetType().Name);
                return mNativeWindow3;
            }
        }

        public IHTMLDataTransfer ClipboardData
        {
            get
            {
                // Reads the IHTMLWindow3 field directly, without the disposal check that
                // NativeWindow3 makes.
                return this.mNativeWindow3.clipboardData;
            }
        }

		[Browsable(false)]
		public object DomWindow
		{
			get { return NativeObject; }
		}

		[Browsable(false)]
		public bool IsClosed
		{
			get
			{
				Application.OleRequired();
				return NativeWindow2.closed;
			}
		}

		[Browsable(true)]
		[ReadOnly(false)]
		[Description("Gets or sets the name that was assigned to this window by its developer.")]
		public override string Name
		{
			get
			{
				Application.OleRequired();				
				return NativeWindow2.name;
			}
			set
			{
                Application.OleRequired();
				NativeWindow2.name = value;
			}
		}

		public override string ObjectId
		{
			get { return mObjectId; }
		}

		[Browsable(false)]
		public Point Position
		{
			get
			{
				Application.OleRequired();
				
				// Both coordinates come from IHTMLWindow3, as the screen positions of the window's
				// left and top edges.
				return new Point(
					NativeWindow3.screenLeft, 
					NativeWindow3.screenTop);
			}
		}

		[Browsable(false)]
		public string StatusBarText
		{
			get
			{
				Application.OleRequired();
				return NativeWindow2.status;
			}
			set
			{
				Application.OleRequired();
				NativeWindow2.status = value;
			}
		}

		[Browsable(false)]
		public Uri Url
		{
			get { return Document.Url; }
		}

		[Browsable(false)]
		public override string Value
		{
			get
			{
				Uri url = Url;
				// Returns an empty string rather than null when the document has no URL.
				return (url != null) ? url.ToString() : string.Empty;
			}
		}

		#endregion

		#region Public Methods

		public void Alert(string message)
		{
			Application.OleRequired();
			NativeWindow2.alert(message);
		}

		public void Close()
		{
			Application.OleRequired();
			NativeWindow2.close();
		}

		public bool Confirm(string message)
		{
			Application.OleRequired();
			return NativeWindow2.confirm(message);
		}

		public void ExecuteScript(string script, string language)
		{
			Application.OleRequired();
			NativeWindow2.execScript(script, language);
		}
		
		public void Focus()
		{
			Application.OleRequired();
			NativeWindow2.focus();
		}

		public void MoveTo(Point point)
		{
			Application.OleRequired();
			// Delegates to the integer overload, which repeats the OLE call before calling moveTo.
			MoveTo(point.X, point.Y);
		}

		public void MoveTo(int x, int y)
		{
			Application.OleRequired();
			NativeWindow2.moveTo(x, y);
		}

		public void Navigate(string url)
		{
			Application.OleRequired();
			NativeWindow2.navigate(url);
		}

		public void Navigate(Uri url)
		{
			Application.OleRequired();
			// The Uri is passed in its string form; a null Uri throws before the native window is
			// reached.
			NativeWindow2.navigate(url.ToString());
		}

		public string Prompt(string message, string defaultInputValue)
		{
			Application.OleRequired();
			// prompt returns an object, so any result that is not a string, including null, comes
			// back as null.
			return NativeWindow2.prompt(message, defaultInputValue) as string;
		}

		public void RemoveFocus()
		{
			Application.OleRequired();
			NativeWindow2.blur();
		}

		public void ResizeTo(int width, int height)
		{
			Application.OleRequired();
			NativeWindow2.resizeTo(width, height);
		}

		public void ResizeTo(Size size)
		{
			Application.OleRequired();
			ResizeTo(size.Width, size.Height);
		}

		public void ScrollTo(int x, int y)
		{
			Application.OleRequired();
			NativeWindow2.scrollTo(x, y);
		}

		public void ScrollTo(Point point)
		{
			Application.OleRequired();
			ScrollTo(point.X, point.Y);
		}

		#endregion

		#region Protected Methods

		protected override void AttachEvent(string name, HtmlObjectEventProxy proxy)
		{
			// Events are not attached to the native window; AddEventHandler and RemoveEventHandler
			// keep handlers only in the Events list.
			throw new System.NotSupportedException();
		}

		protected override void DetachEvent(string name, HtmlObjectEventProxy proxy)
		{
			throw new System.NotSupportedException();
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public override ITarget ParentTarget
		{
			get { return Document; }
		}

		
		protected override void AddEventHandler(object key, Delegate handler)
		{
			Events.AddHandler(key, handler);
		}

		protected override void RemoveEventHandler(object key, Delegate handler)
		{
			Events.RemoveHandler(key, handler);
		}

		#endregion

		#region Overridden Implementation

		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// Both casts run before base.Initialize, so an object lacking either interface throws
			// InvalidCastException before the base does any setup.
			mNativeWindow2 = (IHTMLWindow2)nativeObject;
            mNativeWindow3 = (IHTMLWindow3)nativeObject;
			
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}
		
		protected override void Dispose(bool disposing, bool disconnect)
		{
			if (disposing)
			{
				// The references are cleared and the base is disposed inside one lock on SyncRoot;
				// when disposing is false, neither the lock nor the clearing happens.
				lock (SyncRoot)
				{
					mNativeWindow2 = null;
                    mNativeWindow3 = null;
					base.Dispose(disposing, disconnect);
				}
			}
			else
				base.Dispose(disposing, disconnect);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Shared by all instances and changed only through Interlocked.Increment in the
		/// constructor.
		/// </summary>
		private static int sNextObjectId;
		private readonly string mObjectId;
		private IHTMLWindow2 mNativeWindow2;
        private IHTMLWindow3 mNativeWindow3;
		#endregion
	}


}
