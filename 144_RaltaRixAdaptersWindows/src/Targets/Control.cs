/*
 * Represents a native control window as a target that matches itself against other controls during
 * the application's idle time. A match is scheduled in two ways: by setting an attached Parent, or
 * by receiving certain redraw, text, show or maximize messages while unattached. Either way turns
 * MatchOnIdle on, which subscribes OnMatch to Process.Idle. OnMatch makes one attempt against the
 * parent's controls, or the top-level controls when there is no parent, and its finally block
 * always turns MatchOnIdle off, so each trigger yields at most one idle match. Rectangles of the
 * control become cached ControlRegion targets, which are hit-tested on mouse down and up and
 * disposed on Detach. Bitmap and GDI text capture write a CommandResponse into shared memory for
 * the target process, send its handle with SendMessage and read the structure back.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using RaltaRix.Interop.External.Windows;
using Torrovio.Memory;
using Torrovio.Interop;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Windows.Controls;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// A <see cref="Window"/> representation of a control.
	/// </summary>
	[System.Drawing.ToolboxBitmap(typeof(RaltaRix.Adapters.Controls.Control))]
	public class Control : Window
	{
		/// <summary>
		/// True if matching is to occur the next time the application is idle; otherwise
		/// false
		/// </summary>
		private bool mMatchOnIdle = false;

		/// <summary>
		/// True if the idle event handler has been added. This is used to de-couple
		/// the idle event from the Control.MatchOnIdle property.
		/// </summary>
		private bool mIdleHandlerAdded = false;

		/// <summary>
		/// Used to identify when the code has attempted to match on idle.
		/// </summary>
		private bool mMatchAttempted = false;

		/// <summary>
		/// We consider special regions of the parent control to act as child controls.
		/// This dictionary captures all the regions associated with the current Control
		/// Target.
		/// </summary>
		private HybridDictionary mControlRegions = null;


		#region Construction
		#endregion //Construction

		#region Properties
		/// <summary>
		/// Indicates or sets if the control should match on idle. If any of the 
		/// <see cref="RaltaRix.Windows.Controls.Control.Visible"/> properties have 
		/// been set to <c>true</c>, this property can be set to <c>true</c> to
		/// force a match on the next idle event.
		/// </summary>
		protected virtual bool MatchOnIdle
		{
			get{return mMatchOnIdle;}
			set
			{
				// Only a real change of value touches the subscription, so setting true twice
				// subscribes OnMatch once. AddIdleHandler and RemoveIdleHandler also check
				// mIdleHandlerAdded, so the subscription can be dropped separately from this flag.
				if (value != mMatchOnIdle)
				{
					mMatchOnIdle = value;

					if (value)
						AddIdleHandler();
					else
						RemoveIdleHandler();
				}
			}
		}

		/// <summary>
		/// Gets a value indicating if the OnMatch code has been called.
		/// </summary>
		/// <remarks>
		/// Typically this property is used by <see cref="RaltaRix.Windows.Controls.Menu"/> items
		/// who must call OnMatch() directly to ensure the target is ALWAYS matched in a timely
		/// fashion.
		/// </remarks>
		protected virtual bool MatchAttempted {get {return mMatchAttempted;}}

		/// <summary>
		/// Gets the collection of control regions bound to this control.
		/// </summary>
		protected virtual IDictionary ControlRegions
		{
			get
			{
				// The dictionary is created lazily on first use. Keys are region Rectangles, and
				// Rectangle compares by value, so two requests for the same bounds find the same
				// ControlRegion.
				if (mControlRegions == null)
					mControlRegions = new HybridDictionary();

				return mControlRegions;
			}
		}
		#endregion //Properties

		#region Methods
		/// <summary>
		/// Gets or sets the parent window. Setting an attached parent starts matching on idle.
		/// </summary>
		public override IWindow Parent
		{
			get{return base.Parent;}
			set
			{
				base.Parent = value;

				// The base setter runs first, so the new parent is already in place when a match
				// is scheduled. A null or unattached parent leaves MatchOnIdle unchanged.
				if (value != null && ((ITarget)value).IsAttached)
				{
					Diagnostic.TraceVerbose(TraceCategory.WINDOWS, (IDesignComponent)Adapter, this,
						string.Format("{0},Control.set_Parent,MatchOnIdle=true", 
						WindowHelper.HwndToString(this.Handle)));

					MatchOnIdle = true;
				}
			}
		}

		/// <summary>
		/// Get Targets from a control
		/// </summary>
		public override ICollection GetTargets(IControl control)
		{
			// Only ControlRegion controls get special handling here: each maps to at most one
			// region target per rectangle for this control, built on first request and reused
			// afterwards. Every other kind of control goes to the base lookup.
			if (control is RaltaRix.Adapters.Windows.Controls.ControlRegion)
			{
				ArrayList regions = new ArrayList(1);
				Rectangle rect = ((RaltaRix.Adapters.Windows.Controls.ControlRegion)control).Rectangle;
				// An empty rectangle yields an empty list rather than a region. Example:
				// requesting (10,10,50,20) twice creates one target on the first call and returns
				// that same instance on the second.
				if (rect != Rectangle.Empty)
				{
					// See if the region is already bound
					ControlRegion cr = ControlRegions[rect] as ControlRegion;
					if (cr == null)
					{
						// The region is created through TargetContainer and then initialized with
						// this control and the requested rectangle. Those two values later drive
						// the region's ClientRectangle, Text and click methods.
						cr = (ControlRegion)TargetContainer.CreateTarget(typeof(ControlRegion));
						cr.Initialize(this, rect);
						// Track it
						ControlRegions.Add(rect, cr);
					}

					regions.Add(cr);
				}
				return regions;
			}

			return base.GetTargets (control);
		}

		/// <summary>
		/// Detaches this Target from an Attached window
		/// </summary>
		public override void Detach()
		{
			// Detach control regions
			foreach (ControlRegion cr in ControlRegions.Values)
				cr.Dispose();

			// Regions are disposed before the base detach runs. Clearing the dictionary afterwards
			// means a later GetTargets call builds fresh regions instead of returning disposed
			// ones.
			ControlRegions.Clear();

			// Call base
			base.Detach ();
		}

		/// <remarks>
		///		Some messages received while the control is not attached cause
		///		a match attempt on the next idle event.
		/// </remarks>
		public override void OnWindowsMessageReceived(WindowsMessageEventArgs args)
		{
			IWindowsMessage wm = args.WindowsMessage;

            // We respond to a few msgs either sent or posted to the specified window.
			// Only match on idle when we haven't matched and are not currently monitoring for matches on idle.
			if (!this.IsAttached && !this.MatchOnIdle)
			{
				switch(wm.Msg)
				{
					case BrokersInterop.WM_SETREDRAW:
                        // A positive wParam means redrawing is being switched back on. Switching
                        // it off (wParam 0) schedules nothing.
                        if(wm.WParamIpcPtr.ToIntPtr().ToInt32() > 0)
                        {
                            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, (IDesignComponent)Adapter, (IComponent)null,
                                string.Format("COntrol - Received Message - {0}, msg: WM_SETREDRAW, MatchOnIdle=true", WindowHelper.HwndToString(this.Handle)));
                            MatchOnIdle = true;
                        }
                        break;
                    // Every text change schedules a match, whatever the new text is.
                    case BrokersInterop.WM_SETTEXT:
                        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, (IDesignComponent)Adapter, (IComponent)null,
                            string.Format("Control - Received Message - {0}, msg: WM_SETTEXT, wParam: {1}, lParam: {2}", WindowHelper.HwndToString(args.WindowsMessage.Hwnd), 0, args.WindowsMessage.LParam));
                        MatchOnIdle = true;
                        break;
                    case BrokersInterop.WM_SHOWWINDOW:
                        // Under the Win32 contract, a nonzero wParam means the window is being
                        // shown, and a zero lParam means the message came from a ShowWindow call
                        // rather than from a parent or status change. Hiding never schedules a
                        // match.
                        if (wm.WParamPtr != IntPtr.Zero && wm.LParamPtr == IntPtr.Zero)
                        {
                            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, (IDesignComponent)Adapter, (IComponent)null,
                                string.Format("Control - Received Message - {0}, msg: WM_SHOWWINDOW, wParam: {1:X8}, lParam: {2:X8}", WindowHelper.HwndToString(args.WindowsMessage.Hwnd), args.WindowsMessage.WParamIpcPtr.ToIntPtr().ToInt32(), args.WindowsMessage.LParamIpcPtr.ToIntPtr().ToInt32()));
                            MatchOnIdle = true;
                        }
                        break;
					case WM_SIZE:
                        // Only maximizing schedules a match; plain resizes, minimizing and
                        // restoring are ignored.
                        if (wm.WParamIpcPtr.ToIntPtr().ToInt32() == SIZE_MAXIMIZED)
                        {
                            Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, (IDesignComponent)Adapter, (IComponent)null,
                                string.Format("Control - Received Message - {0}, msg: WM_SIZE (SIZE_MAXIMIZED), wParam: {1:X8}, lParam: {2:X8}", WindowHelper.HwndToString(args.WindowsMessage.Hwnd), args.WindowsMessage.WParamIpcPtr.ToIntPtr().ToInt32(), args.WindowsMessage.LParamIpcPtr.ToIntPtr().ToInt32()));
                            MatchOnIdle = true;
                        }
                        break;
                }
			}

			// The base handler always runs, whether or not a match was scheduled, and only after
			// MatchOnIdle has been set.
			base.OnWindowsMessageReceived (args);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		/// <param name="disposing">True to release managed resources as well.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The idle subscription is removed under SyncRoot, the same lock OnMatch takes, so
				// removal cannot interleave with an OnMatch that holds the lock. The finalizer
				// path leaves the Process.Idle subscription alone.
				lock (this.SyncRoot)
				{
					RemoveIdleHandler();
					base.Dispose(true);
				}
			}
			else
				base.Dispose(false);
		}

		/// <summary>
		/// Removes the idle event handler if it has been added.
		/// </summary>
		/// <remarks>
		/// Overrides should typically call the base version first. This method is used to
		/// decouple code in OnMatch() from MatchOnIdle in the case where a Menu is present.
		/// Since Menu's can't rely on idle (on Vista - alot of times my idle handler won't fire
		/// because the desktop is processing the shut of a menu), the Menu implementation calls
		/// OnMatch by itself and calls RemoveIdleHandler so that in OnMatch, it doesn't cause
		/// attempt to remove the idle event handler.
		/// </remarks>
		protected virtual void RemoveIdleHandler()
		{
			if (mIdleHandlerAdded)
			{
				// A new delegate for the same instance method compares equal to the stored one, so
				// this removes the handler that AddIdleHandler added.
				Process.Idle -= new EventHandler<IdleEventArgs>(OnMatch);
				mIdleHandlerAdded = false;
			}
		}

		#region Mouse Event Handling
		/// <summary>
		/// Overrides the OnMouseDown event handler on the window class to identify if
		/// any window control regions are potentially the object at the current point.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs args) // Local co-ordinates
		{
			Point pt = new Point(args.X, args.Y);
			// Points outside the client area skip the region lookup but still reach the base
			// handler. A region that contains the point is notified before the base handler runs.
			if (this.ClientRectangle.Contains(pt))
			{
				// There are two types of control regions:
				// 1) Child controls as query-able from the parent
				// 2) Control regions that are discovered and specified
				// We handle mouse down for both!
				ControlRegion cr = FindControlRegion(pt);
				if (cr != null)
					cr.OnMouseDown(args);
			}
			base.OnMouseDown(args);
		}

		/// <summary>
		/// Overrides the OnMouseUp event handler on the window class to identify if
		/// any window control regions are potentially the object at the current point.
		/// </summary>
		/// <returns>The result of the base window's mouse up handling.</returns>
		protected override bool OnMouseUp(MouseEventArgs args) //Local co-ordinates
		{
			Point pt = new Point(args.X, args.Y);
			// Points outside the client area skip the region lookup. The region's cancel result is
			// not used here; the return value comes only from the base handler.
			if (this.ClientRectangle.Contains(pt))
			{
				// There are two types of control regions:
				// 1) Child controls as query-able from the parent
				// 2) Control regions that are discovered and specified
				// We handle mouse up for both!
				ControlRegion cr = FindControlRegion(pt);
				if (cr != null)
					cr.OnMouseUp(args);
			}
			return base.OnMouseUp(args);
		}

		/// <summary>
		/// Finds the control region that is at the specified point.
		/// </summary>
		protected virtual ControlRegion FindControlRegion(Point pt)
		{
			// Regions are tried in dictionary order and the first whose ClientRectangle contains
			// the point wins, so for overlapping regions the pick depends on enumeration order.
			foreach (ControlRegion cr in ControlRegions.Values)
			{
				Rectangle rect = cr.ClientRectangle;
				if (rect.Contains(pt))
					return cr;
			}

			// If we're still searching, check if we found a child control
			if (Parent != null && Parent is Control)
			{
				// Map the point to the parent
				Point ptParent = new Point(pt.X + Location.X, pt.Y + Location.Y);
				// The point is shifted by this control's Location into the parent's coordinates
				// and the search repeats there. This walks up through Control parents until a
				// region matches or a parent is not a Control. Example: point (5,8) in a child at
				// Location (40,60) becomes (45,68) in the parent.
				return ((Control)Parent).FindControlRegion(ptParent);
			}
			return null;
		}

		/// <summary>
		/// This function is called when the application is idle 
		/// </summary>
		protected virtual void OnMatch(object sender, EventArgs e)
		{
			// Whatever happens below, the finally block turns MatchOnIdle off, which unsubscribes
			// from Process.Idle. Each scheduling therefore produces at most one attempt.
			try
			{
				// AlertAdapterUnstable runs on every idle invocation, even when the target is
				// destroying and no match follows.
				Adapter.AlertAdapterUnstable();
				if (IsDestroying)
                {
					// Check for cases where OnMatch() is called, but the target requested destruction.
					// Otherwise we can get exceptions on properties like Process, etc.
					Diagnostic.TraceInfo(TraceCategory.WINDOWS, (IDesignComponent)Adapter, (IComponent)null,
						$"Control[{this}].OnMatch(): Match not attempted. Target is destroying.");
                }
				else
                {
					// Lock for threading issues
					lock (this.SyncRoot)
					{
						// Set match attempted flag false
						mMatchAttempted = false;

						// Localize these properties for more concise tracing
						bool visible = AdapterVisible;
						// A missing parent is reported as not attached in the trace.
						bool parentIsAttached = (Parent != null) ? ((ITarget)Parent).IsAttached : false;

						Diagnostic.TraceVerbose(TraceCategory.WINDOWS, (IDesignComponent)Adapter, (IComponent)null,
							$"Control[{this}].OnMatch(): IsDisposed={IsDisposed}, MatchOnIdle={MatchOnIdle}, AdapterVisible={visible}, Parent={Parent}, Parent.IsAttached={parentIsAttached}");

						// Three conditions must all hold: the target is not disposed, it is still
						// flagged for matching, and AdapterVisible is true. If MatchOnIdle was
						// turned off between scheduling and this call, the attempt stops. When any
						// condition fails, mMatchAttempted stays false.
						if (!IsDisposed && MatchOnIdle && visible)
						{
							ControlList controls = null;

							// Check for parent being set to attached.
							if (Parent != null)
							{
								// A parent that exists but is not attached leaves controls null,
								// so no attempt is made. The finally block still clears
								// MatchOnIdle, so a later trigger has to schedule the match again.
								if (((ITarget)Parent).IsAttached)
									controls = ((ITarget)Parent).Control.Controls;
							}
							else
							{
								// No parent. It's gotta be the desktop so enumerate it's controls.
								controls = GetTopLevelControls();
							}

							// mMatchAttempted is set just before MatchTarget, so it reads true
							// even if that call throws.
							if (controls != null)
							{
								// Record the match attempt
								mMatchAttempted = true;

								// Match one more
								MatchingService.MatchTarget(this, controls);
							}
						}
					}
                }
			}
			catch (Exception ex)
			{
				// There may be cleanup internal exceptions if we detach when the app exits.
				// In that case, we don't want to be throwing exceptions from the idle handler.
				// Instead, the exception is published.
				if (Process.HasExited)
                {
					// Once the process has exited, the exception is published and swallowed.
					// Otherwise it propagates to whatever raised the idle event, after the finally
					// block runs.
					Diagnostic.PublishException(ex, null);
                }
				else
					throw;
			}
			finally
			{
				// Stop the idle event handling.
				this.MatchOnIdle = false;
			}
		}

		/// <summary>
		/// Adds the idle event handler if it has not already been added.
		/// </summary>
		private void AddIdleHandler()
		{
			// The guard means repeated calls never subscribe OnMatch twice, which would run the
			// match more than once per idle event.
			if (!mIdleHandlerAdded)
			{
				Process.Idle += new EventHandler<IdleEventArgs>(OnMatch);
				mIdleHandlerAdded = true;
			}
		}

		/// <summary>
		/// Returns the ControlTargetCollection of the root-most windows for this Process.
		/// </summary>
		private ControlList GetTopLevelControls()
		{
			var ie = Adapter as IEdgeIEMonitor;

			// When the adapter implements IEdgeIEMonitor, its own top-level list is used;
			// otherwise the adapter's Controls collection is.
			return ie == null ? ((IAdapter)this.Adapter).Controls : ie.GetTopLevelControls();
		}
		#endregion //Mouse Event Handling

		#region Operator Role Support Methods
		#region Check Methods
		#endregion //Check Methods

		#region Other Methods
		#region Bitmap Capture Methods
		/// <summary>
		/// Uses IPC to capture an image from the target window
		/// </summary>
		/// <param name="clientAreaOnly">True to capture only the client area.</param>
		/// <param name="includeChildren">True to include child windows.</param>
		/// <returns>The captured image, or null if the target is not attached.</returns>
		[Description("Capture a Bitmap image of the current control.")]
		public Bitmap CaptureBitmap(bool clientAreaOnly, bool includeChildren)
		{
			Bitmap image = null;

			// Unattached targets return null without contacting the target process.
			if (this.IsAttached)
				image = InvokeBitmapCommand(this.Handle, clientAreaOnly, includeChildren);

			return image;
		}

		/// <summary>
		/// Sends a CREATE_BITMAP command to the target process. Uses Memory
		/// access to save the bitmap image then loads into an Image and sends back
		/// </summary>
		/// <param name="hwnd">The window to capture.</param>
		/// <param name="clientAreaOnly">True to capture only the client area.</param>
		/// <param name="includeChildren">True to include child windows.</param>
		/// <returns>The captured image, or null if the command was not answered.</returns>
		protected Bitmap InvokeBitmapCommand(IntPtr hwnd, bool clientAreaOnly, bool includeChildren)
		{
			Bitmap image = null;

			// The structure is both request and reply: the fields set here tell the target process
			// what to capture, and the same memory is read back once SendMessage returns. hMemory
			// starts as SharedMemory.INVALID_MEMORY and memSize as zero; the reply's memSize gives
			// the byte count of the image data.
			BrokersInterop.CommandResponse resp = new BrokersInterop.CommandResponse();
			resp.hwnd = new IpcHandle(hwnd);
			resp.hdc = new IpcHandle(0);
			resp.command = BrokersInterop.WM_OS_CAPTURE_BITMAP;
			resp.result = new IpcPointer(0);
			resp.hMemory = new IpcHandle(SharedMemory.INVALID_MEMORY);
			resp.memSize = 0;
			resp.count = 0;
			// Booleans travel as integers, 1 for true and 0 for false. useMemoryDC is always 1 for
			// bitmap capture.
			resp.clientAreaOnly = (clientAreaOnly == true) ? 1 : 0;
			resp.includeChildren = (includeChildren == true) ? 1 : 0;
			resp.useMemoryDC = 1;

			//create shared memory, write the command structure and send the shared memory's handle as the lParam
			SharedMemory mem = new SharedMemory(System.Runtime.InteropServices.Marshal.SizeOf(typeof(BrokersInterop.CommandResponse)), ((IProcessIdProvider)Process).Pid);
			mem.AllocateAndWriteStructure(resp);
			IntPtr mem32Handle = mem.Handle;

			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, (IDesignComponent)Adapter, (IComponent)null, string.Format(
				"Control.InvokeBitmapCommand - SendMessage - {0}, msg: WM_OS_CAPTURE_BITMAP, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(Handle), BrokersInterop.WM_OS_CAPTURE_BITMAP,
                mem.Handle.ToInt32()));
			// SendMessage blocks until the target window has processed the message, so the
			// structure read next already holds the reply. The command id is also sent as wParam,
			// and the shared-memory handle as lParam, narrowed to int.
			RaltaRix.Interop.External.Windows.User.SendMessage(hwnd, BrokersInterop.WM_OS_CAPTURE_BITMAP, BrokersInterop.WM_OS_CAPTURE_BITMAP, (int)mem32Handle);

			//read back the results
			resp = (BrokersInterop.CommandResponse)mem.ReadStructure(resp.GetType());
			// The request buffer is freed right after the reply is read; from here on only the
			// values copied into resp are used.
			mem.DeallocateAll();
			mem.Dispose();
            // The reply is accepted only when its command field still holds WM_OS_CAPTURE_BITMAP;
            // otherwise null is returned.
            if (resp.command == BrokersInterop.WM_OS_CAPTURE_BITMAP)
            {
                try
                {
                    // Any failure while creating the stream or decoding the image is wrapped in an
                    // Exception, with the original as its inner exception.
                    var ms = SharedMemoryStream.NewBitmapMemoryStream((uint)resp.memSize);
                    image = (Bitmap)Bitmap.FromStream(ms);
                }
                catch(Exception ex)
                {
                    throw new Exception("SharedMemoryStream Exception", ex);
                }
            }

			return image;
		}
		#endregion //Bitmap Capture Methods
		#region Capture Methods
		/// <summary>
		/// Uses IPC to capture text from the target window
		/// </summary>
		/// <param name="rectangle">The area to capture text from.</param>
		/// <param name="useDirectText">True to capture the GDI text directly.</param>
		/// <returns>The captured text, trimmed.</returns>
		[System.ComponentModel.Description("Capture Owner drawn text from GDI")]
		public string CaptureGdiText(Rectangle rectangle, bool useDirectText)
		{
			RECT r;
			StringBuilder sb = new StringBuilder("");

			// Rectangle's edges are copied into the RECT field by field. Bottom and Right are the
			// exclusive edges, Y+Height and X+Width.
			r.Top  = rectangle.Top;
			r.Bottom = rectangle.Bottom;
			r.Left = rectangle.Left;
			r.Right = rectangle.Right;

			// useDirectText picks the direct command. The other path asks for the client area
			// only, children included, drawn to a memory DC.
			BrokersInterop.CommandResponse resp = useDirectText ? InvokeGdiTextDirectCommand(Handle,  //The hwnd
				true, //include Chidren
				r, //The RECTANGLE etc
				((IProcessIdProvider)Process).Pid) : InvokeGdiTextCommand(Handle,  //The hwnd
				true, //clientAreaOnly
				true, //include Chidren
				true, //use Memory Hdc
				r, //The RECTANGLE etc
				((IProcessIdProvider)Process).Pid);


			// Text is read from the buffer named by the reply's hMemory and then freed here. The
			// text buffer allocated by the Invoke methods is therefore released by this caller.
			SharedMemory mem = new SharedMemory(resp.hMemory);
			sb.Append(mem.ReadStringUnicode()); 
			mem.DeallocateAll();
			mem.Dispose();

			// If the reply still names the seeded buffer and nothing else was written to it, the
			// single space it holds trims to an empty string.
			if (sb.Length > 0)
			{
				return sb.ToString().Trim();
			}
			else return "";
		}

		/// <summary>
		/// Sends a CAPTURE_GDI_TEXT command to the target process. Uses Windows Messages and SHared Memory
		/// to request method in target of owner's to do work in it's own soace to statisfy a request.
		/// </summary>
		/// <param name="hwnd">The window to capture text from.</param>
		/// <param name="clientAreaOnly">True to capture only the client area.</param>
		/// <param name="includeChildren">True to include child windows.</param>
		/// <param name="useMemoryDC">True to use a memory DC, false for a window DC.</param>
		/// <param name="rect">The area to capture text from.</param>
		/// <param name="pid">The id of the target process.</param>
		/// <returns>The command response written back by the target process.</returns>
		public static BrokersInterop.CommandResponse InvokeGdiTextCommand(
			IntPtr hwnd,
			bool clientAreaOnly, bool includeChildren, bool useMemoryDC,
			RECT rect,
			int pid)
		{
			//create shared memory, copy the unicode string and send the shared memory's handle as the lParam
			SharedMemory mem = new SharedMemory(512, pid);
			// The 512-byte text buffer is allocated for the target process and seeded with a
			// single space; its handle and size travel in hMemory and memSize. This method never
			// frees it; CaptureGdiText does so after reading the text.
			mem.WriteStringUnicode(" ");

			BrokersInterop.CommandResponse resp = new BrokersInterop.CommandResponse();
			resp.hwnd = new IpcHandle(hwnd);
			resp.hdc = new IpcHandle(0);
			resp.command = BrokersInterop.WM_OS_CAPTURE_GDI_TEXT;
			resp.result = new IpcPointer(0);
			resp.hMemory = new IpcHandle(mem.Handle);
			resp.memSize = 512;
			resp.rect = rect;
			resp.count = 0;
			resp.clientAreaOnly = (clientAreaOnly == true) ? 1 : 0;
			resp.includeChildren = (includeChildren == true) ? 1 : 0;
			resp.useMemoryDC = (useMemoryDC == true) ? 1 : 0;


			// A second shared buffer holds the CommandResponse itself. Its handle, not the text
			// buffer's, is sent as lParam.
			SharedMemory smemResult = new SharedMemory(resp /*Object containing structure to write*/, pid);

			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, string.Format(
				"Control.InvokeGdiTextCommand - SendMessage - {0}, msg: WM_OS_CAPTURE_GDI_TEXT, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(hwnd), BrokersInterop.WM_OS_CAPTURE_GDI_TEXT,
                smemResult.Handle.ToInt32()));

			RaltaRix.Interop.External.Windows.User.SendMessage(hwnd, BrokersInterop.WM_OS_CAPTURE_GDI_TEXT, BrokersInterop.WM_OS_CAPTURE_GDI_TEXT, (int)smemResult.Handle);
			// SendMessage returns only after the target has processed the request, so the
			// structure read back holds the reply, including the hMemory the caller reads text
			// from.
			resp = (BrokersInterop.CommandResponse)smemResult.ReadStructure(resp.GetType());

			// Only the structure buffer is deallocated here; the text buffer stays for the caller.
			smemResult.DeallocateAll();

			return resp;
		}

		/// <summary>
		/// Sends a CAPTURE_GDI_TEXT_DIRECT command to the target process. Uses Windows Messages and SHared Memory
		/// to request method in target of owner's to do work in it's own soace to statisfy a request.
		/// </summary>
		/// <param name="hwnd">The window to capture text from.</param>
		/// <param name="includeChildren">True to include child windows.</param>
		/// <param name="rect">The area to capture text from.</param>
		/// <param name="pid">The id of the target process.</param>
		/// <returns>The command response written back by the target process.</returns>
		public static BrokersInterop.CommandResponse InvokeGdiTextDirectCommand(
			IntPtr hwnd,
			bool includeChildren,
			RECT rect,
			int pid)
		{
			// This follows the same exchange as InvokeGdiTextCommand but with the direct-text
			// command id. clientAreaOnly is fixed at 0 and useMemoryDC at 1, and the 512-byte text
			// buffer is again left for the caller to free.
			SharedMemory mem = new SharedMemory(512, pid);
			mem.WriteStringUnicode(" ");

			BrokersInterop.CommandResponse resp = new BrokersInterop.CommandResponse();
			resp.hwnd = new IpcHandle(hwnd);
			resp.hdc = new IpcHandle(IntPtr.Zero);
			resp.command = BrokersInterop.WM_OS_CAPTURE_GDI_TEXT_DIRECT;
			resp.result = new IpcPointer(0);
			resp.hMemory = new IpcHandle(mem.Handle);
			resp.memSize = 512;
			resp.rect = rect;
			resp.count = 0;
			resp.clientAreaOnly = 0;
			resp.includeChildren = (includeChildren == true) ? 1 : 0;
			resp.useMemoryDC = 1;


			//create shared memory, copy the structures CommandResponse into memory and have the otsher application write the data, and read it back.
			SharedMemory smemResult = new SharedMemory(resp /*Object containing structure to write*/, pid);

			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, string.Format(
				"Control.InvokeGdiTextDirectCommand - SendMessage - {0}, msg: WM_OS_CAPTURE_GDI_TEXT_DIRECT, wParam: {1}, lParam: {2}", 
				WindowHelper.HwndToString(hwnd), BrokersInterop.WM_OS_CAPTURE_GDI_TEXT_DIRECT, smemResult.Handle.ToInt32()));

			RaltaRix.Interop.External.Windows.User.SendMessage(hwnd, BrokersInterop.WM_OS_CAPTURE_GDI_TEXT_DIRECT, BrokersInterop.WM_OS_CAPTURE_GDI_TEXT_DIRECT, (int)smemResult.Handle);
			resp = (BrokersInterop.CommandResponse)smemResult.ReadStructure(resp.GetType());

			smemResult.DeallocateAll();

			return resp;
		}
		#endregion //Capture Methods
		#endregion //Other Methods
		#endregion //Operator Role Support Methods
		#endregion //Methods
	}
}
