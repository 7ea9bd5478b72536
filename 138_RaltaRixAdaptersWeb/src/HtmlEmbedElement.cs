/*
 * Adapts an HTML EMBED element and finds the native child window of the browser's server window
 * that renders it, so that window can be targeted. The window is matched by bounds against the
 * element's rectangle: an exact match first, then the closest area among windows at the same
 * origin. If no window is found yet, the element subscribes to the server's WindowAdded event and
 * checks each new window on the process thread until one matches. On a match the window gets this
 * element as its logical container, watching stops and EmbedWindowFound fires; a private lock
 * guards the found window across threads and disposal.
 */
namespace RaltaRix.Adapters.Web
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web.WebBase;
	using Diag = RaltaRix.Diagnostics;
	using Design = RaltaRix.Adapters.Design;

	/// <summary>
	/// Represents an IE target Html element for the EMBED HTML tag.
	/// </summary>
// The Designer attribute is used to provide a custom user interface for this class at design-time.
	[Designer("RaltaRix.Adapters.Web.Design.HtmlEmbedElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class HtmlEmbedElement : HtmlElement, ILogicalContainer
	{
		/// <summary>
		/// Class name of overlay windows: they are skipped when matching the embed window and are
		/// the only windows FindOverlayWindow returns.
		/// </summary>
		private const string IE_OVERLAY = "Internet Explorer_ObjectOverlay";
		private mshtml.IHTMLEmbedElement mIHTMLEmbedElement;
		private IWindow mEmbedWindow;
		private bool mWatchingNewWindows;
		// these variables are used to to handle dispose issues when we are waitng for window to be created
		private readonly object mEmbedWindowSyncRoot = new object();
		/// <summary>
		/// Created once, so repeated WindowAdded notifications reuse one delegate for BeginInvoke.
		/// </summary>
		private OnWindowAddedDelegate mOnWindowAddedDelegate;

		// delegates
		protected delegate void OnWindowAddedDelegate(IWindow window);

		#region Constructors
		public HtmlEmbedElement()
		{
		}
		#endregion

		#region Events
		private static readonly object EmbedWindowFoundEvent = new object();
		public event System.EventHandler EmbedWindowFound
		{
			add{Events.AddHandler(EmbedWindowFoundEvent, value);}
			remove{Events.RemoveHandler(EmbedWindowFoundEvent, value);}
		}
		#endregion

		#region Properties
		[Browsable(false)]
		public mshtml.IHTMLEmbedElement NativeEmbedElement
		{
			get 
			{ 
				if(IsDisposed)
					throw new ObjectDisposedException(this.GetType().Name);
				return mIHTMLEmbedElement; 
			}
		}
		
		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public IWindow EmbedWindow
		{
			get
			{ 
				lock(mEmbedWindowSyncRoot)
				{
					// Searches lazily on first read and again after the found window is disposed;
					// a failed search leaves null, so the next read searches again.
					if(mEmbedWindow == null)
						FindEmbedWindow();
					return mEmbedWindow; 
				}
			}
		}

		public string src
		{
			get
			{
				return this.NativeEmbedElement.src;
			}
		}

		[Browsable(true)]
		public override string Name
		{
			get { return this.NativeEmbedElement.name; }
		}

		public int Width
		{
			get
			{ 
				int val;
				// The numeric part of the width attribute goes to val; the unit returned here is
				// discarded and is exposed through WidthUnit instead.
				HtmlUtilities.StringToSizeUnit(this.NativeEmbedElement.width as string, out val); 
				return val;
			}
		}

		public SizeUnit WidthUnit
		{
			get
			{ return HtmlUtilities.StringToSizeUnit(this.NativeEmbedElement.width as string); }		
		}

		public int Height
		{
			get 
			{ 
				int val;
				HtmlUtilities.StringToSizeUnit(this.NativeEmbedElement.height as string, out val); 
				return val;
			}
		}

		public SizeUnit HeightUnit
		{
			get
			{
				return HtmlUtilities.StringToSizeUnit(this.NativeEmbedElement.height as string);
			}
		}
		#endregion		
		
		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			this.mIHTMLEmbedElement = (mshtml.IHTMLEmbedElement)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);

			// Reading EmbedWindow runs a search; if it finds nothing, new windows are watched so a
			// window created later can still be matched.
			if(EmbedWindow == null)
				this.StartWatchingNewWindows();
		}
		
		public override void Attach(IControl control)
		{
			lock(mEmbedWindowSyncRoot)
			{
				if(EmbedWindow == null)		
					this.StartWatchingNewWindows();
			}
			
			base.Attach (control);
		}

		public override void Detach()
		{
			// Unsubscribes from WindowAdded before the base detach so no further window checks are
			// queued for this element.
			this.StopWatchingNewWindows();
			base.Detach();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				// Holding SyncRoot keeps the native element from being cleared while another
				// holder of that lock is using it.
				lock(SyncRoot)
				{
					this.mIHTMLEmbedElement = null;
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
		
		/// <summary>
		/// Among the server's overlay-class windows, picks the one whose overlap with the embed
		/// window's bounds has the largest area; for example, overlaps of 100x50 and 200x20 give
		/// 5000 and 4000, so the first one wins. Returns null when there is no embed window or no
		/// overlay overlaps it.
		/// </summary>
		protected virtual IWindow FindOverlayWindow()
		{
			lock(mEmbedWindowSyncRoot)
			{
				Rectangle overlayRect = Rectangle.Empty;
				IWindow overlayWindow = null;
				
				IWindow embedWindow = this.EmbedWindow;
				if(embedWindow == null)
				{
					return null;
				}
				Rectangle embedWindowRect = embedWindow.Bounds;
				
				lock(this.InternetExplorerServer.Windows.SyncRoot)
				{
					foreach(IWindow window in this.InternetExplorerServer.Windows)
					{
						Rectangle windowRect = window.Bounds;
						Rectangle intersect = embedWindowRect;
						intersect.Intersect(windowRect);
	
						// The comparison is strict, so on equal areas the earlier window is kept
						// and a window with no overlap never wins.
						if(intersect.Width * intersect.Height > overlayRect.Width * overlayRect.Height)
						{
							if(window.WindowClassName == IE_OVERLAY)
							{
								// this is a "better" overlay window
								overlayRect = intersect;
								overlayWindow = window;
							}
						}
					}
				}
				
				return overlayWindow;
			}
		}
		
		#region Watching for new windows
		private void StartWatchingNewWindows()
		{
			// The flag keeps the handler from being subscribed twice.
			if(!mWatchingNewWindows)
			{
				this.InternetExplorerServer.WindowAdded += new WindowEventHandler(OnWindowAdded);
				mWatchingNewWindows = true;
			}
		}

		private void StopWatchingNewWindows()
		{
			if(mWatchingNewWindows)
			{
				this.InternetExplorerServer.WindowAdded -= new WindowEventHandler(OnWindowAdded);
				mWatchingNewWindows = false;
			}
		}
		
		/// <summary>
		/// Keeps only those of the process's enqueued created windows whose parent handle is the
		/// server window's handle.
		/// </summary>
		private WindowList GetEnqueuedIESeverWindows()
		{
			WindowList windows = new WindowList();
			foreach(IWindow window in Process.GetEnqueuedCreatedWindows())
			{
				IntPtr parentHandle = WindowHelper.GetParent(window.Handle);					
				if(parentHandle != IntPtr.Zero && parentHandle == this.InternetExplorerServer.Handle)
				{
					windows.Add(window);
				}
			}
			return windows;
		}
		
		protected void OnWindowAdded(object sender, WindowEventArgs args)
		{
			if(mOnWindowAddedDelegate == null)
			{
				mOnWindowAddedDelegate = new OnWindowAddedDelegate(OnWindowAdded);
			}
			
			// The actual check is queued through the process's BeginInvoke, which runs the IWindow
			// overload, and this handler returns without waiting.
			Process.BeginInvoke(mOnWindowAddedDelegate, new object[]{args.Window});
			
		}
		
		protected void OnWindowAdded(IWindow window)
		{
			Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, string.Format("HtmlObjectElement.OnWindowAdded: window.Handle={0:X8}", window.Handle.ToInt32()));
			
			lock(this.mEmbedWindowSyncRoot)
			{
				// Rechecked under the lock because a queued check may run after disposal or after
				// another path has already found the window.
				if(!IsDisposed && mEmbedWindow == null)
				{
					IWindow newEmbedWindow = null;
					try 
					{ 
						// check visible first.  i don't know why but i get a crash subscribing to event sometime
						if(newEmbedWindow == null && window.Visible && window.WindowClassName != IE_OVERLAY)
						{
							Rectangle childRect = this.CalculateRectangle();	
							Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, string.Format("HtmlEmbedElement.OnWindowAdded: element.Rect={0} window.Rect={1} window.Handle={2:X8}", childRect, window.Bounds, window.Handle.ToInt32() ));
							if(window.Bounds == childRect)
							{
								newEmbedWindow = window;
							}
						}
					}
					catch(Exception e)
					{
						Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, "HtmlEmbedElement.OnWindowAdded exception.  This error will be ignored.");
						Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, e.Message);
					}
					
					if(newEmbedWindow != null)
					{
						OnEmbedWindowFound(newEmbedWindow);
						// Once a match is found, no further new windows are examined.
						StopWatchingNewWindows();
					}
				}
			}
		}
		#endregion 
		
		public virtual IWindow FindEmbedWindow()
		{
			return FindEmbedWindow(false);	
		}
		
		/// <summary>
		/// Searches the server's current windows by location and, when requested, the enqueued
		/// windows too; a hit is recorded through OnEmbedWindowFound, which raises
		/// EmbedWindowFound.
		/// </summary>
		public virtual IWindow FindEmbedWindow(bool searchEnqueuedWindows)
		{
			IWindow window = null;
			lock(mEmbedWindowSyncRoot)
			{
				if(window == null)
				{
					Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, "Unable to find ole window. Using location.");
					
					window = FindObjectWindowByLocation(this.InternetExplorerServer.Windows);
					if(window == null && searchEnqueuedWindows)
					{
						window = FindObjectWindowByLocation(GetEnqueuedIESeverWindows());
					}
				}
				
				if(window != null) 
				{
					OnEmbedWindowFound( window ); 
				}
				else
				{
					Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, "Unable to find object window using ole or location.");
				}
			}
			return window;
		}
		
		/// <summary>
		/// Clearing the field makes the next EmbedWindow read search again.
		/// </summary>
		protected virtual void OnEmbedWindowDisposed(object sender, System.EventArgs e)
		{
			lock(mEmbedWindowSyncRoot)
			{
				mEmbedWindow = null;
			}
		}
		
		protected virtual void OnEmbedWindowFound(IWindow window)
		{
			Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, string.Format("HtmlEmbedElement.OnEmbedWindowFound: {0}", window));
			
			// Makes this element the window's logical container, and subscribes to Disposed so the
			// stored window is cleared when it goes away.
			mEmbedWindow = window;
			mEmbedWindow.LogicalContainer = this;

			if(mEmbedWindow != null) 
			{
				mEmbedWindow.Disposed += new System.EventHandler(OnEmbedWindowDisposed);
			}
			
			FireEvent(EmbedWindowFoundEvent, System.EventArgs.Empty);			
		}
		
		/// <summary>
		/// Returns the first visible non-overlay window whose bounds exactly equal the element's
		/// rectangle, and otherwise falls back to the closest match.
		/// </summary>
		protected virtual IWindow FindObjectWindowByLocation(WindowList childWindows)
		{
			lock(mEmbedWindowSyncRoot)
			{
				IWindow objectWindow = null;
	
				Rectangle objectElementRectangle = CalculateRectangle();
	
				foreach(IWindow childWindow in childWindows)
				{
					if(childWindow.Visible && childWindow.Bounds == objectElementRectangle && childWindow.WindowClassName != IE_OVERLAY)
					{
						objectWindow = childWindow;
						break;
					}
				}
				if(objectWindow == null)
				{
					objectWindow = FindClosestMatchObjectWindowByLocation(objectElementRectangle, childWindows);
				}
				return objectWindow;
			}
		}
		
		/// <summary>
		/// Considers visible non-overlay windows whose top-left corner is within 1 pixel of the
		/// element's on both axes, and picks the one whose area differs least from the element's.
		/// For example, for a 100x100 element, children of 101x100 and 98x100 differ by 100 and
		/// 200, so the first is chosen; on a tie the earlier window is kept.
		/// </summary>
		protected IWindow FindClosestMatchObjectWindowByLocation(Rectangle objectElementRectangle, WindowList children)
		{
			Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, 
				"HtmlEmbedElement.FindClosestMatchObjectWindowByLocation: searching for closest matching object window : " + 
				objectElementRectangle.ToString());

			IWindow closestMatchingWindow = null;
			int elementArea = objectElementRectangle.Height * objectElementRectangle.Width;
			int leastDelta = Int32.MaxValue;
			
			foreach(IWindow child in children)
			{
				Rectangle childRect = child.Bounds;
				
				int xdelta = Math.Abs(childRect.X - objectElementRectangle.X);
				int ydelta = Math.Abs(childRect.Y - objectElementRectangle.Y);
				
				Diag.Diagnostic.TraceVerbose(Diag.TraceCategory.WEB, "FindClosestMatchObjectWindowByLocation:   child: " + childRect.ToString() + " " + closestMatchingWindow );
				if(child.Visible && xdelta <= 1 && ydelta <= 1 && child.WindowClassName != IE_OVERLAY)
				{
					int childArea = childRect.Height * childRect.Width;
					int delta = Math.Abs(elementArea - childArea);
					
					if(delta < leastDelta)
					{
						leastDelta = delta;
						closestMatchingWindow = child;
					}
				}
			}
			return closestMatchingWindow;
		}
		
		/// <summary>
		/// Returns the embed window as the single target, or an empty array when none is found;
		/// reading EmbedWindow may start a search.
		/// </summary>
		public override System.Collections.ICollection GetTargets(IControl control)
		{
			IWindow window = this.EmbedWindow;
			if(window != null)
				return new IWindow[]{window};
			else
				return new IWindow[0];
		}
	}
}
