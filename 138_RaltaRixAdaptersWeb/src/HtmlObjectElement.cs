/*
 * Wraps an HTML object element, exposes its attributes and hosted COM object, and ties the element
 * to the native window that displays that object. ObjectWindow finds the window on first read. It
 * asks the hosted object for its IOleWindow handle first, then compares the element's rectangle
 * with the Internet Explorer server's child windows, first for an exact match and then within one
 * pixel. When no window exists yet, the element subscribes to the server's WindowAdded event and
 * posts each new window to the Process thread. It stops listening once a match is recorded through
 * OnObjectWindowFound. mObjectWindowSyncRoot serializes every search and every write of the cached
 * window, and the hosted object's type supplies dynamic members that are called by name through
 * reflection.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Collections;
using RaltaRix.Design;
using RaltaRix.Adapters.Windows;
using RaltaRix;
using RaltaRix.Diagnostics;
using RaltaRix.ApplicationFramework;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.NativeInterfaces;
using RaltaRix.DynamicMembers;
using RaltaRix.Adapters.Interop;
using RaltaRix.Adapters;
using Torrovio.Exceptions;
using mshtml;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase;


namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Wraps an HTML object element and locates the native window that hosts its embedded object.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.HtmlObjectElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class HtmlObjectElement : HtmlElement, IDynamicTarget, ILogicalContainer
	{
		/// <summary>
		/// Window class name of overlay windows; every window search skips this class except
		/// FindOverlayWindow, which looks only for it.
		/// </summary>
		private const string IE_OVERLAY = "Internet Explorer_ObjectOverlay";
		/// <summary>
		/// Matched as a case-sensitive substring of the element's classid by IsEmbeddedBrowser, so
		/// extra text around it in the attribute still matches.
		/// </summary>
		private const string WEB_BROWSER_CLASS_ID = "8856F961-340A-11D0-A96B-00C04FD705A2";

		#region Fields
		/// <summary>
		/// The object window sync root.
		/// </summary>
		private readonly object mObjectWindowSyncRoot = new object();
		
		/// <summary>
		/// IHTMLObjectElement
		/// </summary>
		private IHTMLObjectElement mIHTMLObjectElement;
		
		/// <summary>
		/// The object window.
		/// </summary>
		private IWindow mObjectWindow;
		
		/// <summary>
		/// True when we are waiting for the Object Window to be found.
		/// </summary>
		private bool mWatchingNewWindows = false;

		/// <summary>
		/// Recomputed on every read of Object, so a later failed read sets it back to false.
		/// </summary>
		private bool mObjectRetrieved = false;
		
		/// <summary>
		/// Created on first use so each WindowAdded notification posts the same delegate instead of
		/// allocating a new one.
		/// </summary>
		private OnWindowAddedDelegate mOnWindowAddedDelegate;

		#endregion

		#region Delegates
		/// <summary>
		/// Lets GetOleWindowHandle re-invoke itself on the Process thread.
		/// </summary>
		private delegate IntPtr GetOleWindowHandleDelegate();

		/// <summary>
		/// Signature of the IWindow overload of OnWindowAdded, which the event overload posts
		/// asynchronously to the Process thread.
		/// </summary>
		protected delegate void OnWindowAddedDelegate(IWindow window);
		#endregion

		
		#region Initializing
		/// <summary>
		/// Initializes a new instance of the <see cref="HtmlObjectElement"/> class.
		/// </summary>
		public HtmlObjectElement()
			: base()
		{
		}
		

		/// <summary>
		/// Responsible for initialization when "overriding" the type
		/// </summary>
		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// Stored before anything else because IsEmbeddedBrowser and ObjectWindow below read
			// the element through NativeObjectElement.
			this.mIHTMLObjectElement = (IHTMLObjectElement)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
			// Reading ObjectWindow already runs a search; only an embedded browser whose window is
			// still missing starts listening here, and other object elements start listening in
			// Attach.
			if (this.IsEmbeddedBrowser && this.ObjectWindow == null) 
			{
				StartWatchingNewWindows();
			}
		}
		
		/// <summary>
		/// Attach, find child window creator
		/// </summary>
		/// <param name="control"></param>
		public override void Attach(IControl control)
		{
			// Holding the window lock makes the null check and the subscription one step relative
			// to OnWindowAdded, which takes the same lock before recording a window.
			lock (mObjectWindowSyncRoot)
			{
				Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlObjectElement.Initialize. Finding ObjectWindow classID=" + this.ClassId);
				//find element window, note this may fail, if window is not created yet
				//so, lets prepare to re-acchive in the event window is created
				//post back
				if (ObjectWindow == null)
				{
					StartWatchingNewWindows();
				}
			}
			// Base attachment runs outside the window lock.
			base.Attach (control);
		}

		/// <summary>
		/// Detach
		/// </summary>
		public override void Detach()
		{
			// Unsubscribing first stops new window notifications from being queued for a detached
			// element.
			StopWatchingNewWindows();
			base.Detach();
		}

		/// <summary>
		/// <see cref="IDisposable.Dispose"/>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Managed state is released only on explicit disposal; the finalizer path just
			// forwards to the base class.
			if (disposing)
			{
				lock (SyncRoot)
				{
					//only one object window - the native window.  This object is represents
					//provided by the client to display in the native window.
					//no need to watch window messages.
					StopWatchingNewWindows();

					// The element reference is dropped inside the same lock as the unsubscription,
					// before base disposal runs.
					mIHTMLObjectElement = null;
					base.Dispose (true);
				}
			}
			else
			{
				base.Dispose (false);
			}
		}
		#endregion


		#region Events
		/// <summary>
		/// Raised when the Object Window is found for the first time.
		/// </summary>
		private static readonly object ObjectWindowFoundEvent = new object();
		/// <summary>
		/// Handlers are stored in the inherited Events list under the static ObjectWindowFoundEvent
		/// key and are raised by OnObjectWindowFound through FireEvent.
		/// </summary>
		public event EventHandler ObjectWindowFound
		{
			add{Events.AddHandler(ObjectWindowFoundEvent, value);}
			remove{Events.RemoveHandler(ObjectWindowFoundEvent, value);}
		}
		#endregion

		
		#region Properties
		/// <summary>
		/// Gets the <see cref="IHTMLObjectElement"/> element wrapped by this instance.
		/// </summary>
		[Browsable(false)]
		public IHTMLObjectElement NativeObjectElement
		{
			get
			{
				// Every attribute property below reads through this getter, so they all throw
				// ObjectDisposedException once the element is disposed.
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

				return mIHTMLObjectElement;
			}
		}

		/// <summary>
		/// Gets the object hosted by this element, or null if it cannot be retrieved.
		/// </summary>
		[Browsable(false)]
		public object Object
		{
			get
			{
				object result = null;
				try
				{
					// The COM property can fail while the object is unavailable or when access is
					// denied; both cases are traced and give null instead of an exception.
					result = NativeObjectElement.@object;
				}
				catch(COMException e)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("Unable to retrieve IHtmlObjectElement.@object property.  Returning null instead.  Error: {0}", e));					
				}
				catch(UnauthorizedAccessException eax)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("Unable to retrieve IHtmlObjectElement.@object property.  Returning null instead.  Error: {0}", eax));					
				}
				mObjectRetrieved = result != null;
				return result;
			}
		}


		/// <summary>
		/// The <see cref="IWindow"/> that belongs to this
		/// <see cref="HtmlObjectElement"/> instance.  The window is the internal
		/// IE WebBrowser control that hosts the Object.
		/// </summary>
		/// <valum>The object window for this instance.</valum>
		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public IWindow ObjectWindow
		{
			get
			{
				// The lazy search and the returned read share the lock with OnWindowAdded and
				// OnObjectWindowDisposed, so the search does not interleave with those writers.
				lock (mObjectWindowSyncRoot)
				{
					// Find window if it has not yet been set.
					if (mObjectWindow == null)
					{						
						try
						{							
							// A successful search stores its result through OnObjectWindowFound; a
							// failed one leaves the field null, so the next read searches again.
							// Enqueued Process windows are not searched from here.
							FindObjectWindow();
						}
						catch (Exception e)
						{
							// Any search failure is swallowed, so the getter returns null instead
							// of throwing.
							Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlObjectElement.ObjectWindow exception.  The following error will be ignored.");				
							Diagnostic.TraceVerbose(TraceCategory.WEB, e.Message);
						}						
					}
					return mObjectWindow;
				}
			}
		}

		/// <summary>
		/// Determines if the WebBrowser object is embedded in the page, or if this object stands alone.
		/// </summary>
		/// <returns>True if the WebBrowser is hosted in the page, false if it is free standing.</returns>
		public bool IsEmbeddedBrowser
		{
			get
			{
				string classId = this.ClassId;
				// A null or empty classid means the element is not an embedded browser.
				return (!string.IsNullOrEmpty(classId) && classId.Contains(WEB_BROWSER_CLASS_ID));
			}
		}


		/// <summary>
		/// <see cref="IHTMLObjectElement.classid"/>
		/// </summary>
		public string ClassId
		{
			get
			{
				return this.NativeObjectElement.classid;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.code"/>
		/// </summary>
		public string Code
		{
			get
			{
				return this.NativeObjectElement.code;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.codeBase"/>
		/// </summary>
		public string CodeBase
		{
			get
			{
				return this.NativeObjectElement.codeBase;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.codeType"/>
		/// </summary>
		public string CodeType
		{
			get
			{
				return this.NativeObjectElement.codeType;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.data"/>
		/// </summary>
		public string Data
		{
			get
			{
				return this.NativeObjectElement.data;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.name"/>
		/// </summary>
		[Browsable(true)]
		public override string Name
		{
			get
			{
				return this.NativeObjectElement.name;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.readyState"/>
		/// </summary>
		public ReadyState ReadyState
		{
			get
			{
				return (ReadyState)this.NativeObjectElement.readyState;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.type"/>
		/// </summary>
		public string Type
		{
			get
			{
				return this.NativeObjectElement.type;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.width"/>
		/// </summary>
		/// <returns>The width of this <see cref="HtmlObjectElement"/>.</returns>
		public int Width
		{
			get
			{
				int width;
				// StringToSizeUnit returns the number through the out parameter; a width attribute
				// that is not a string is passed in as null.
				HtmlUtilities.StringToSizeUnit(this.NativeObjectElement.width as string, out width);
				return width;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.width"/>
		/// </summary>
		/// <returns>The <see cref="SizeUnit"/> of this <see cref="HtmlObjectElement"/> instance's width.</returns>
		public SizeUnit WidthUnit
		{
			get
			{
				// Parses the same attribute as Width but returns only the unit.
				return HtmlUtilities.StringToSizeUnit(this.NativeObjectElement.width as string);
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.height"/>
		/// </summary>
		public int Height
		{
			get
			{
				int height;
				// Parsed the same way as Width: only the numeric part is kept, and a non-string
				// attribute is passed as null.
				HtmlUtilities.StringToSizeUnit(this.NativeObjectElement.height as string, out height);
				return height;
			}
		}

		/// <summary>
		/// <see cref="IHTMLObjectElement.height"/>
		/// </summary>
		/// <returns>The <see cref="SizeUnit"/> of this <see cref="HtmlObjectElement"/> instance's height.</returns>
		public SizeUnit HeightUnit
		{
			get
			{
				return HtmlUtilities.StringToSizeUnit(this.NativeObjectElement.height as string);
			}
		}
		
		#endregion

	
		#region Methods
		/// <summary>
		/// Retrieves the Overlay window that IE created.  We need this to perform clicks, mouse over HTML elements.
		/// </summary>
		protected virtual IWindow FindOverlayWindow()
		{
			// Returns null when no object window is known; otherwise it keeps the overlay-class
			// server window whose intersection with the object window is largest. Example: against
			// bounds (0,0,200,100), an overlay at (50,0,200,100) overlaps 150x100 = 15000 and
			// beats one overlapping 100x100 = 10000.
			lock (mObjectWindowSyncRoot)
			{
				IWindow overlayWindow = null;
				IWindow window = this.ObjectWindow;
				if (window == null)
				{
					return null;
				}
				Rectangle rect = ((IBasicControlTarget)window).Bounds;

				//get the window with the most overlapping area
				Rectangle bestOverlap = Rectangle.Empty;

				// Enumeration runs under the collection's SyncRoot, as it does in
				// FindOleObjectWindow.
				lock(this.InternetExplorerServer.Windows.SyncRoot)
				{
					foreach (IWindow child in this.InternetExplorerServer.Windows)
					{
						Rectangle childRect = rect;
						childRect.Intersect(((IBasicControlTarget)child).Bounds);
							// The comparison is strict and bestOverlap starts empty, so a window
							// with zero overlap is never chosen and a tie keeps the window found
							// first.
							if ((childRect.Width * childRect.Height) > (bestOverlap.Width * bestOverlap.Height) && child.WindowClassName == IE_OVERLAY)
							{
								bestOverlap = childRect;
								overlayWindow = child;
							}
					}
				}
				return overlayWindow;
			}
		}

		/// <summary>
		/// Enables this <see cref="HtmlObjectElement"/> to discover the new window that is spawned
		/// when the <see cref="WebBrowser"/> COM object is added to the page.  Once the window is discovered
		/// the window will be associated with this <see cref="HtmlObjectElement"/>.
		/// </summary>
		private void StartWatchingNewWindows()
		{
			// The flag keeps the handler from being attached twice when both Initialize and Attach
			// call this method.
			if (mWatchingNewWindows == false)
			{
				this.InternetExplorerServer.WindowAdded += new WindowEventHandler(this.OnWindowAdded);
				mWatchingNewWindows = true;
			}
		}
		
		/// <summary>
		/// Stops listening for the child <see cref="IE.WebBrowser"/> to be hosted in a new window so 
		/// the window can be discovered.
		/// </summary>
		private void StopWatchingNewWindows()
		{
			if (mWatchingNewWindows == true)
			{
				// A new delegate for the same instance method compares equal to the one added, so
				// this removes the handler added in StartWatchingNewWindows.
				this.InternetExplorerServer.WindowAdded -= new WindowEventHandler(this.OnWindowAdded);
				mWatchingNewWindows = false;
			}
		}

		/// <summary>
		/// Filters the windows the Process has queued down to those whose parent handle is the
		/// Internet Explorer server's handle.
		/// </summary>
		private WindowList GetEnqueuedIESeverWindows()
		{
			WindowList result = new WindowList();
			foreach (IWindow window in Process.GetEnqueuedCreatedWindows())
			{
				IntPtr owner = WindowHelper.GetParent(window.Handle);
				// Rejecting a zero parent first keeps top-level windows from matching when the
				// server handle is itself zero.
				if(owner != IntPtr.Zero && owner == InternetExplorerServer.Handle)
				{
					//this is owned by the ieserver
					result.Add(window);
				}
			}
			return result;
		}

		/// <summary>
		/// Determines if the <see cref="IWindow"/> being added is the internal <see cref="WebBrowser"/> object inernal
		/// window.  If it is it will call <see cref="OnObjectWindowAdded"/>.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		protected void OnWindowAdded(object sender, WindowEventArgs args)
		{
			// The posted delegate is created once and reused for every later notification.
			if(mOnWindowAddedDelegate == null)
			{
				mOnWindowAddedDelegate = new OnWindowAddedDelegate(OnWindowAdded);
			}
			// The handler only posts the work; the match runs later through Process.BeginInvoke,
			// so this method returns without waiting for it.
			this.Process.BeginInvoke(mOnWindowAddedDelegate, new object[]{args.Window});
		}


		/// <summary>
		/// Determines if the <see cref="IWindow"/> being added is the internal <see cref="WebBrowser"/> object inernal
		/// window.  If it is, watching for new windows stops.
		/// </summary>
		/// <param name="window">The window being added to the Internet Explorer
		/// server.</param>
		protected void OnWindowAdded(IWindow window)
		{
			// Reached through the delegate posted by the event overload; the handle is traced as
			// eight hex digits.
			Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("HtmlObjectElement.OnWindowAdded: window.Handle={0:X8}", window.Handle.ToInt32()));
			//try to find the window now...if we didn't get it during initialization
			lock (mObjectWindowSyncRoot)
			{	
				// Notifications are ignored once the element is disposed or a window has already
				// been recorded.
				if(!this.IsDisposed  && mObjectWindow == null)
				{				
					IWindow objectWindow = null;
					try
					{
						//The bounds on an overlay window change very often
						//and therefore would never match for subsequent object elements.
						//Given the changing nature of the IE overlay we
						//only look for the control window and ignore overlay
						//windows altogether
						objectWindow = FindOleObjectWindow();

						// Falls back to bounds only for a visible, non-overlay window, and only on
						// an exact match. Example: an element at (10,20,300,200) matches only a
						// window whose Bounds are exactly that rectangle; the one-pixel tolerance
						// of the closest-match search does not apply here.
						if (objectWindow == null && ((IBasicControlTarget)window).Visible && window.WindowClassName != IE_OVERLAY)
						{
							Rectangle objectElementRectangle = CalculateRectangle();
							Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("HtmlObjectElement.OnWindowAdded: element.Rect={0} window.Rect={1} window.Handle={2:X8}", objectElementRectangle, ((IBasicControlTarget)window).Bounds, window.Handle.ToInt32()));
							if (((IBasicControlTarget)window).Bounds == objectElementRectangle)
							{								
								objectWindow = window;	
							}
						}
					}
					catch (Exception e)
					{
						Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlObjectElement.OnWindowAdded exception.  This error will be ignored.");
						Diagnostic.TraceVerbose(TraceCategory.WEB, e.Message);
					}
					// A match is recorded and raised through OnObjectWindowFound, and then
					// listening stops; with no match the subscription stays for the next window.
					if(objectWindow != null)
					{
						OnObjectWindowFound(objectWindow);
						StopWatchingNewWindows();
					}
					//else, must have been a different hwnd
				}
			}
		}

		/// <summary>
		/// Discovers the child window owned by the Internal Internet Explorer server that matches the location of this <see cref="HtmlObjectElement"/>.
		/// </summary>
		/// <returns>An <see cref="IWindow"/> that represents the childwindow of <see cref="InternetExplorerServer"/> that matches this <see cref="HtmlObjectElement"/>.  If the window is not found then null is returned.</returns>
		public virtual IWindow FindObjectWindow()
		{
			// The parameterless overload never searches the Process's queued windows.
			return FindObjectWindow(false);
		}

		/// <summary>
		/// Discovers a child window owned by the Internal IE's Internet Explorer Server that matches this <see cref="HtmlObjectElement"/>
		/// by searching <see cref="InternetExplorerServer"/> windows.
		/// </summary>
		/// <param name="searchEnqueuedWindowsByLocation">
		/// Specifies whether the IESereverWindows should be retrieved from the Process object.  If true, 
		/// the <see cref="RaltaRix.Adapters.Windows.IWindowsProcess.GetEnqueuedCreatedWindows"/> will be called
		/// to retrieve windows that have been enqueued from the Process.  These windows are enqueuded by the Process
		/// when the process has not initialized yet.
		/// </param>
		/// <returns>An <see cref="IWindow"/> that represents the child window of <see cref="InternetExplorerServer"/>
		/// that matches this <see cref="HtmlObjectElement"/>.  If the window is not found then null is returned.
		/// </returns>
		public virtual IWindow FindObjectWindow(bool searchEnqueuedWindowsByLocation)
		{
			IWindow objectWindow = null;

			lock(mObjectWindowSyncRoot)
			{
				// Search order is the OLE handle first, then an exact or near bounds match among
				// the server's current windows, then, only when asked, the same bounds search
				// among queued windows parented to the server.
				objectWindow = this.FindOleObjectWindow();
				if(objectWindow == null)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlObjectElement.FindObjectWindow: Unable to find ole window. Using location.");
					objectWindow = FindObjectWindowByLocation(this.InternetExplorerServer.Windows);
					if(objectWindow == null && searchEnqueuedWindowsByLocation == true)
					{
						objectWindow = FindObjectWindowByLocation(GetEnqueuedIESeverWindows());
					}
				}
	
				if (objectWindow != null)
				{
					 // A found window is recorded here, so a direct call also updates ObjectWindow
					 // and raises ObjectWindowFound.
					 OnObjectWindowFound(objectWindow);
				}			
				else
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, "Unable to find object window using ole or location.");
				}
			}
			return objectWindow;
		}
		
		/// <summary>
		/// Attempts to retrieve the native window of this IHTMLObjectElement by asking the
		/// native @object (this.Object) that they query for IOleWindow.  This works with ObjectElements that
		/// host ActiveX controls and App.exe embedded using OLE.
		/// </summary>
		protected IntPtr GetOleWindowHandle()
		{
			// IOleWindow is queried on the Process thread; from any other thread the method
			// re-enters itself there through Invoke and returns that call's handle.
			if(this.Process.InvokeRequired)
			{
				return (IntPtr)this.Process.Invoke(new GetOleWindowHandleDelegate(this.GetOleWindowHandle), null);
			}			

			// Object already turns COM failures into null, and null falls through to IntPtr.Zero,
			// the same result as an object without IOleWindow.
			IOleWindow oleWindow = this.Object as IOleWindow;
			
			if(oleWindow != null)
			{
				IntPtr oleWindowHandle;
				oleWindow.GetWindow(out oleWindowHandle);
				return oleWindowHandle;
			}
			Diagnostic.TraceVerbose(TraceCategory.WEB, "FindOleObjectWindow: Unable to find ole window. Cannot cast object to IOleWindow.");
			return IntPtr.Zero;
		}

		/// <summary>
		/// Finds the window whose handle the hosted object reports through IOleWindow, searching
		/// the Internet Explorer server's windows first and then the windows enqueued by the Process.
		/// </summary>
		protected virtual IWindow FindOleObjectWindow()
		{
			lock(mObjectWindowSyncRoot)
			{
				IWindow oleObjectWindow = null;
				// A zero handle ends the OLE search at once; callers then fall back to matching by
				// location.
				IntPtr hwnd  = GetOleWindowHandle();
				if(hwnd != IntPtr.Zero)
				{
					//search in the IServer for the window
					lock(this.InternetExplorerServer.Windows.SyncRoot)
					{
						// Only an identical handle counts; no bounds are compared on this path.
						foreach(IWindow child in this.InternetExplorerServer.Windows)
						{
							if(child.Handle == hwnd)
							{
								//found it
								oleObjectWindow = child;
								break;
							}
						}
					}
					if(oleObjectWindow == null)
					{
						//we didn't find the window in the IE_SERVER...
						//so, let's check the enqueued ones from Process
						//it is possible the ole window has been enqueued
						//from process
						WindowList ieServerWindows = GetEnqueuedIESeverWindows();
						foreach(IWindow child in ieServerWindows)
						{
							if(child.Handle == hwnd)
							{
								//found it
								oleObjectWindow = child;
								break;
							}
						}
						if(oleObjectWindow == null)
						{
							Diagnostic.TraceVerbose(TraceCategory.WEB, "FindOleObjectWindow: Unable to find ole window. Hwnd is not a child of the browser, or an enqueued window.");
						}
					}
				
				}
				else
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, "FindOleObjectWindow: Unable to find ole window. Hwnd is zero.");
				}
				return oleObjectWindow;
			}
		}


		/// <summary>
		/// Discovers the window owned by another window that matches <see cref="CalculateRectangle"/>
		/// </summary>
		/// <returns>The window or null</returns>
		protected virtual IWindow FindObjectWindowByLocation(WindowList childWindows) 
		{
			lock(mObjectWindowSyncRoot)
			{
				IWindow situatedWindow = null;
				// The first visible, non-overlay window whose Bounds equal the element's
				// calculated rectangle wins; the tolerant search runs only when no window matches
				// exactly.
				Rectangle elementRect = CalculateRectangle();
				foreach (IWindow child in childWindows) 
				{
					if (((IBasicControlTarget)child).Visible && ((IBasicControlTarget)child).Bounds == elementRect && child.WindowClassName != IE_OVERLAY) 
					{
						situatedWindow = child;					
						break;
					}
				}
				if (situatedWindow == null)
				{			
					situatedWindow = FindClosestMatchObjectWindowByLocation(elementRect, childWindows);
				}

				return situatedWindow;
			}
		}
		
		/// <summary>
		/// Within the range of allowable matches finds the window that has the closest matching location.
		/// </summary>
		protected IWindow FindClosestMatchObjectWindowByLocation(Rectangle objectElementRectangle, WindowList children) 
		{
			Diagnostic.TraceVerbose(TraceCategory.WEB, "HtmlObjectElement.FindClosestMatchObjectWindowByLocation: searching for closest matching object window : " + objectElementRectangle.ToString());	
			IWindow possibleMatch = null;
			// A visible, non-overlay child qualifies when its top-left corner is within one pixel
			// of the element's on each axis. Among those, the smallest area difference wins.
			// Example: for an element at (100,50,400,300) with area 120000, a child at
			// (101,50,398,300) differs by 600 and beats one at (100,51,400,310), which differs by
			// 4000.
			int tolColorArea = objectElementRectangle.Height * objectElementRectangle.Width;
			// Starting at int.MaxValue lets any qualifying child with a smaller area difference
			// become the first candidate; the strict comparison keeps the earlier child on ties.
			int minTol = int.MaxValue;
			foreach (IWindow child in children) 
			{
				Rectangle crect = ((IBasicControlTarget)child).Bounds;
				int dx = Math.Abs(crect.X - objectElementRectangle.X);
				int dy = Math.Abs(crect.Y - objectElementRectangle.Y);
				Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("FindClosestMatchObjectWindowByLocation:   child: {0} {1}", crect, possibleMatch));	
				if (((IBasicControlTarget)child).Visible && dx <= 1 && dy <= 1 && child.WindowClassName != IE_OVERLAY) 
				{					
					int colorArea = crect.Height * crect.Width;
					int tol = Math.Abs(tolColorArea - colorArea);
					if (tol < minTol) 
					{
						minTol = tol;
						possibleMatch = child;
					}
				}
			}
			return possibleMatch;
		}

		/// <summary>
		/// Returns the targets owned by this IDynamicTarget
		/// </summary>
		public override ICollection GetTargets(IControl control)
		{
			// Reading ObjectWindow may trigger the lazy search; the result is a one-element array
			// or an empty array, never null.
			IWindow objectWindow = this.ObjectWindow;
			return objectWindow != null ? new IWindow[]{objectWindow} : (new IWindow[0]);
		}

		/// <summary>
		/// Called to create the dynamic members
		/// </summary>
		/// <param name="control">The control that receives the dynamic members.</param>
		public virtual void InitializeDynamicMembers(IControl control)
		{
			// Object is read again at each use; null means the hosted object could not be
			// retrieved.
			if(this.Object == null)
			{
				throw new NullReferenceException("Object is null. The object may not be loaded.");
			}

			//get the type of the Object			
			Type objectType = TypeLibraryImporter.GetTypeForObject((IComponent)control, this.Object);
			if(objectType == null)
			{
				throw new NullReferenceException("Object type is null. The object may not provide type info.");
			}


			//remove any members that were provided last time
			lock(control.DynamicMembers.SyncRoot)
			{
				// Members are copied to an array first because removing from the collection while
				// enumerating it would break the enumeration. Only members tagged with the
				// DynamicTarget source are removed, so members from other sources survive a rerun.
				IDynamicMember[] members = new IDynamicMember[control.DynamicMembers.Count];
				control.DynamicMembers.CopyTo(members, 0);

				foreach(IDynamicMember member in members)
				{
					if(DynamicMemberSources.ParseSource(member.Source) == "DynamicTarget")
					{
						control.DynamicMembers.Remove(member);
					}
				}
			}

			//add members based on type of object
			if(objectType.IsInterface)
			{
				InitializeDynamicMembers(control, objectType);
			}
			else if(objectType.IsClass)
			{
				//get type's interfaces and check for CoClassAttribute
				//match type against the CoclassAttribute to get the 
				//the proper interface
				foreach(Type t in objectType.GetInterfaces())
				{
					CoClassAttribute att = (Attribute.GetCustomAttribute(t, typeof(CoClassAttribute))) as CoClassAttribute;
					if(att != null && att.CoClass == objectType)
					{
						InitializeDynamicMembers(control, t);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Initializes dynamic members for an interface
		/// </summary>
		/// <param name="objectType">The type whose members are added.</param>
		protected virtual void InitializeDynamicMembers(IControl control, Type objectType)
		{
			//add all of the properties defined on the interface
			foreach(PropertyInfo property in objectType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{
				// DeclaredOnly limits the members to those declared on this type itself. Each one
				// is tagged with DynamicTarget and the type's full name, the tag that the removal
				// step and GetInitialServicingEvent parse.
				DynamicPropertyInfo info = control.DynamicMembers.AddProperty(property);
				info.Source = DynamicMemberSources.Format("DynamicTarget", objectType.FullName);				
			}
			
			//add all the methods defined on the interface
			foreach(MethodInfo method in objectType.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
			{			
				// Property accessors and event add or remove methods are skipped; the name checks
				// also exclude such methods when they are not flagged as special names.
				if(!method.IsSpecialName && !method.Name.StartsWith("add_") && !method.Name.StartsWith("remove_"))
				{
					DynamicMethodInfo info = control.DynamicMembers.AddDynamicMethod(method);
					info.Source = DynamicMemberSources.Format("DynamicTarget", objectType.FullName);				
				}
			}
		}
		
		/// <summary>
		/// Called when the object window is disposed.
		/// Sets the <see cref="mObjectWindow"/> to null.
		/// </summary>
		protected virtual void OnObjectWindowDisposed(object sender, EventArgs e)
		{
			// Clearing the field under the window lock makes the next read of ObjectWindow search
			// again.
			lock(mObjectWindowSyncRoot)
			{
				mObjectWindow = null;
			}
		}
		
		/// <summary>
		/// Raises the <see cref="ObjectWindowFoundEvent"/>.  Overrides should be written to handle
		/// outside processing of extended WebBrowsers.
		/// </summary>
		/// <param name="window"></param>
		protected virtual void OnObjectWindowFound(IWindow window)
		{
			// Stores the window, makes this element its logical container, hooks the window's
			// disposal, then raises ObjectWindowFound; both callers in this class hold
			// mObjectWindowSyncRoot while calling.
			Diagnostic.TraceVerbose(TraceCategory.WEB, String.Format("HtmlObjectElement.OnObjectWindowFound: {0}", window));
			
			//keep hold of the object to be found
			this.mObjectWindow = window;
			//set the logical container
			((ITarget)this.mObjectWindow).LogicalContainer = this;

			if(this.mObjectWindow != null)
			{
				// The disposal handler clears the cached window, so a destroyed window is not
				// returned again.
				this.mObjectWindow.Disposed += new EventHandler(this.OnObjectWindowDisposed);
			}

			//tell our object
			FireEvent(ObjectWindowFoundEvent, EventArgs.Empty);
			
		}
		
		/// <summary>
		/// Invoke the method
		/// </summary>
		/// <param name="methodName"></param>
		/// <param name="parameters"></param>
		/// <param name="sourceString"></param>
		public object InvokeMethod(string methodName, object[] parameters, string sourceString)
		{
			// This helper and the three below each check that the object is loaded and that the
			// source tag is DynamicTarget before touching it by name.
			if(this.Object == null)
			{
				throw new NullReferenceException("Object is null. The object may not be loaded.");
			}

			string source;
			string memberInfo;
			//parse out member name from source string
			DynamicMemberSources.Parse(sourceString, out source, out memberInfo);
			//validate
			if(source != "DynamicTarget")
			{
				// A source tag other than DynamicTarget means the member was not created by
				// InitializeDynamicMembers here.
				throw new BaseApplicationException(string.Format("Dynamic member source {0} is not recognized.", sourceString));
			}	
	
			// Late binding on the object's runtime type dispatches by name, so methodName and the
			// arguments must match a member of the hosted object.
			return this.Object.GetType().InvokeMember(methodName, BindingFlags.InvokeMethod, null, this.Object, parameters);
		}

		/// <summary>
		/// Get the value of the property
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="sourceString"></param>
		public object GetPropertyValue(string propertyName, string sourceString)
		{
			if(this.Object == null)
			{
				throw new NullReferenceException("Object is null. The object may not be loaded.");
			}

			string source;
			string memberInfo;
			//parse out member name from source string
			DynamicMemberSources.Parse(sourceString, out source, out memberInfo);
			//validate
			if(source != "DynamicTarget")
			{
				throw new BaseApplicationException(string.Format("Dynamic member source {0} is not recognized.", sourceString));
			}	
	
			// Passing null arguments reads a parameterless property.
			return this.Object.GetType().InvokeMember(propertyName, BindingFlags.GetProperty, null, this.Object, null);
		}

		/// <summary>
		/// Set the value of the property
		/// </summary>
		/// <param name="propertyName"></param>
		/// <param name="newValue"></param>
		/// <param name="sourceString"></param>
		public void SetPropertyValue(string propertyName, object newValue, string sourceString)
		{
			if(this.Object == null)
			{
				throw new NullReferenceException("Object is null. The object may not be loaded.");
			}

			string source;
			string memberInfo;
			//parse out member name from source string
			DynamicMemberSources.Parse(sourceString, out source, out memberInfo);
			//validate
			if(source != "DynamicTarget")
			{
				throw new BaseApplicationException(string.Format("Dynamic member source {0} is not recognized.", sourceString));
			}	

			// The new value is passed as the single argument of the property set.
			this.Object.GetType().InvokeMember(propertyName, BindingFlags.SetProperty, null, this.Object, new object[] {newValue});
		}

		/// <summary>
		/// Get an <see cref="EventInfo"/> for a System.Type
		/// </summary>
		/// <param name="name"></param>
		public void GetInitialServicingEvent(string name, out object instance, out EventInfo eventInfo, string sourceString)
		{
			if(this.Object == null)
			{
				throw new NullReferenceException("Object is null.");
			}

			string source;
			string memberInfo;
			//parse out member name from source string
			DynamicMemberSources.Parse(sourceString, out source, out memberInfo);
			//validate
			if(source != "DynamicTarget")
			{
				throw new BaseApplicationException(string.Format("Dynamic member source {0} is not recognized.", sourceString));
			}

			// The parsed member info is resolved as a type name, without throwing and ignoring
			// case, so an unknown name yields null and the exception below.
			Type objectType = TypeResolutionService.GetType(memberInfo, false, true);
			if(objectType == null)
			{
				throw new BaseApplicationException(string.Format("Dynamic member source {0} is not recognized. Unable to resolve type.", sourceString));
			}
			
			//get event info
			eventInfo = objectType.GetEvent(name);
			// The event is looked up on the resolved type rather than on the object's runtime
			// type; the hosted object is returned as the instance to attach to.
			if(eventInfo == null)
			{
				throw new NullReferenceException(String.Format("Could not find event {0}. The object may have changed since interrogation.", name));
			}

			instance = this.Object;
		}
		#endregion //Methods

	}
}
