using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using NativeMethods = RaltaRix.Adapters.Windows.Win32.NativeMethods;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// The target for a native window (HWND) of a hooked process. Every windows target derives from it:
	/// it reads the window through user32 and drives it with window messages.
	/// </summary>
	[TargetDescription(0, "Handle", "Handle", "{0:X8}")]
	[TargetDescription(1, "Class", "WindowClassName")]
	[TargetDescription(2, "Text", "Text")]
	public class Window : Target, IWindow
	{
		#region Window message and style constants
		protected const int WM_SIZE = 0x0005;
		protected const int SIZE_MAXIMIZED = 2;
		protected const int WM_COMMAND = 0x0111;
		protected const int WM_NOTIFY = 0x004E;
		protected const int WM_SETTEXT = 0x000C;
		protected const int WM_GETTEXT = 0x000D;
		protected const int WM_GETTEXTLENGTH = 0x000E;
		protected const int WM_CLOSE = 0x0010;
		protected const int WM_KEYDOWN = 0x0100;
		protected const int WM_KEYUP = 0x0101;
		protected const int WM_CHAR = 0x0102;
		protected const int WM_CONTEXTMENU = 0x007B;
		protected const int WM_LBUTTONDOWN = 0x0201;
		protected const int WM_LBUTTONUP = 0x0202;
		protected const int WM_LBUTTONDBLCLK = 0x0203;
		protected const int WM_RBUTTONDOWN = 0x0204;
		protected const int WM_RBUTTONUP = 0x0205;
		protected const int MK_LBUTTON = 0x0001;
		protected const int MK_RBUTTON = 0x0002;
		protected const int GWL_STYLE = -16;
		protected const int GWL_EXSTYLE = -20;
		protected const int GWL_ID = -12;
		protected const int WS_VISIBLE = 0x10000000;
		protected const int WS_DISABLED = 0x08000000;
		protected const int WS_CHILD = 0x40000000;
		protected const int WS_POPUP = unchecked((int)0x80000000);
		protected const int WS_CAPTION = 0x00C00000;
		protected const int WS_EX_DLGMODALFRAME = 0x00000001;
		protected const int WS_EX_MDICHILD = 0x00000040;
		protected const int SW_HIDE = 0;
		protected const int SW_SHOW = 5;
		protected const int VK_RETURN = 0x0D;
		protected const int VK_LBUTTON = 0x01;
		private const int DefaultSynchronousTimeout = 5000;
		#endregion

		#region Event keys
		private static readonly object WindowsMessageReceivedEvent = new object();
		private static readonly object WindowsMessageProcessedEvent = new object();
		private static readonly object CustomMessageReceivedEvent = new object();
		private static readonly object WindowsContextMenuOpenedEvent = new object();
		private static readonly object WindowsContextMenuClosedEvent = new object();
		private static readonly object ForegroundWindowSetEvent = new object();
		private static readonly object SizeChangedEvent = new object();
		private static readonly object StyleChangedEvent = new object();
		private static readonly object ActivatedEvent = new object();
		protected static readonly object ClickEvent = new object();
		protected static readonly object ClickingEvent = new object();
		protected static readonly object DoubleClickEvent = new object();
		protected static readonly object DoubleClickingEvent = new object();
		protected static readonly object RightClickEvent = new object();
		protected static readonly object RightClickingEvent = new object();
		protected static readonly object EnabledChangedEvent = new object();
		protected static readonly object GotFocusEvent = new object();
		protected static readonly object LostFocusEvent = new object();
		private static readonly object KeyDownEvent = new object();
		private static readonly object KeyUpEvent = new object();
		private static readonly object KeyPressEvent = new object();
		protected static readonly object TextChangedEvent = new object();
		private static readonly object UserModifiedEvent = new object();
		protected static readonly object VisibleChangedEvent = new object();
		protected static readonly object HiddenEvent = new object();
		protected static readonly object ShownEvent = new object();
		private static readonly object MouseDownEvent = new object();
		private static readonly object MouseUpEvent = new object();
		protected static readonly object CutEvent = new object();
		protected static readonly object CopyEvent = new object();
		protected static readonly object PasteEvent = new object();
		#endregion

		#region Fields
		private IntPtr mHandle = IntPtr.Zero;
		private IWindow mParent;
		private IWindowsProcess mProcess;
		private readonly WindowList mWindows = new WindowList();
		private WindowCharacterSet mCreationCharacterSet = WindowCharacterSet.Unicode;
		private int mCreateSequence;
		private object mWindowTag;
		private bool mIsDestroying;
		private bool mIsCreatedByChild;
		private readonly ManualResetEvent mInitializedSignal = new ManualResetEvent(false);
		private ToolTip mToolTip;
		private bool mWindowAttached;
		#endregion

		#region Initialization
		/// <summary>
		/// Binds this target to the window with the specified handle.
		/// </summary>
		public virtual void Initialize(IntPtr hwnd)
		{
			mHandle = hwnd;
			OnInitialized(EventArgs.Empty);
		}

		/// <summary>
		/// Signals waiters (see <see cref="WaitForInitialized"/>) that the window has been initialized.
		/// </summary>
		public virtual void SignalInitialized()
		{
			mInitializedSignal.Set();
		}

		/// <summary>
		/// Waits until the window has been signalled initialized.
		/// </summary>
		public bool WaitForInitialized(int timeout)
		{
			return mInitializedSignal.WaitOne(timeout);
		}
		#endregion

		#region IWindow properties
		[Browsable(false)]
		public IntPtr Handle
		{
			get { return mHandle; }
		}

		public override nint GetHandle()
		{
			return mHandle;
		}

		/// <summary>
		/// The adapter that hooks the process of this window.
		/// </summary>
		[Browsable(false)]
		public virtual IWindowsAdapter Adapter
		{
			get
			{
				IWindowsProcess process = Process;
				return process != null ? process.Adapter : null;
			}
		}

		/// <summary>
		/// The process that owns this window: the one set by the process, else the one hosting the target's
		/// site, else the adapter's process of the window's thread.
		/// </summary>
		[Browsable(false)]
		public virtual IWindowsProcess Process
		{
			get
			{
				if (mProcess == null)
				{
					if (Site != null)
						mProcess = Site.GetService(typeof(IWindowsProcess)) as IWindowsProcess;

					if (mProcess == null && mParent != null)
						mProcess = mParent.Process;
				}
				return mProcess;
			}
			set { mProcess = value; }
		}

		public virtual IWindow Parent
		{
			get { return mParent; }
			set { mParent = value; }
		}

		public override ITarget ParentTarget
		{
			get { return (ITarget)Parent ?? (ITarget)Process; }
		}

		public IntPtr ParentHandle
		{
			get { return User.GetParent(mHandle); }
		}

		public WindowCharacterSet CreationCharacterSet
		{
			get { return mCreationCharacterSet; }
			set { mCreationCharacterSet = value; }
		}

		public virtual WindowCharacterSet CharacterSet
		{
			get { return NativeMethods.IsWindowUnicode(mHandle) ? WindowCharacterSet.Unicode : WindowCharacterSet.ANSI; }
		}

		public int ControlId
		{
			get { return User.GetWindowLong(mHandle, GWL_ID); }
		}

		public int CreateSequence
		{
			get { return mCreateSequence; }
			set { mCreateSequence = value; }
		}

		public int Style
		{
			get { return User.GetWindowLong(mHandle, GWL_STYLE); }
		}

		public int ExtendedStyle
		{
			get { return User.GetWindowLong(mHandle, GWL_EXSTYLE); }
		}

		public bool IsDestroying
		{
			get { return mIsDestroying; }
		}

		public bool IsForeground
		{
			get { return User.GetForegroundWindow() == mHandle; }
		}

		public bool IsCreatedByChild
		{
			get { return mIsCreatedByChild; }
			set { mIsCreatedByChild = value; }
		}

		/// <summary>
		/// The window class name, as an application registered it.
		/// </summary>
		public virtual string WindowClassName
		{
			get { return WindowHelper.GetWindowClassName(mHandle); }
		}

		/// <summary>
		/// The class name of the window as Windows knows it (a superclassed window reports the class it was created from).
		/// </summary>
		public virtual string RealWindowClassName
		{
			get
			{
				StringBuilder sb = new StringBuilder(256);
				return NativeMethods.RealGetWindowClass(mHandle, sb, sb.Capacity) > 0 ? sb.ToString() : WindowClassName;
			}
		}

		/// <summary>
		/// Child, form, dialog or MDI child, from the window styles; the desktop window (class #32769) and a
		/// top-level window without WS_VISIBLE are Desktop and Invisible.
		/// </summary>
		public virtual WindowType WindowType
		{
			get
			{
				int exStyle = ExtendedStyle;
				if ((exStyle & WS_EX_MDICHILD) != 0)
					return WindowType.MdiChild;
				if ((Style & WS_CHILD) != 0)
					return WindowType.Child;
				if (WindowClassName == "#32769")
					return WindowType.Desktop;
				if ((Style & WS_VISIBLE) == 0)
					return WindowType.Invisible;
				if ((exStyle & WS_EX_DLGMODALFRAME) != 0 || WindowClassName == "#32770")
					return WindowType.Dialog;
				return WindowType.Form;
			}
		}

		public WindowList Windows
		{
			get { return mWindows; }
		}

		public object WindowTag
		{
			get { return mWindowTag; }
			set { mWindowTag = value; }
		}

		public override string NativeTypeName
		{
			get { return WindowClassName; }
		}

		public override string ObjectId
		{
			get { return WindowHelper.HwndToString(mHandle); }
		}

		public override string Id
		{
			get { return ControlId.ToString(); }
		}

		public override string Text
		{
			get { return GetText(0); }
			set
			{
				SendMessage(WM_SETTEXT, IntPtr.Zero, value ?? string.Empty);
			}
		}

		/// <summary>
		/// True while the window's process is not known (the window is not bound to a hooked process).
		/// </summary>
		[Browsable(false)]
		protected virtual bool NoProcess
		{
			get { return Process == null; }
		}

		/// <summary>
		/// True if the window and all its parents are visible: the adapter only matches visible windows.
		/// </summary>
		[Browsable(false)]
		public virtual bool AdapterVisible
		{
			get { return User.IsWindowVisible(mHandle); }
		}

		/// <summary>
		/// Whether the window is still to be matched when its process next goes idle: subclasses that match
		/// themselves at idle time read it, and clear it once they are matched.
		/// </summary>
		protected bool MatchOnIdle { get; set; }
		#endregion

		#region IBasicControlTarget
		public virtual bool Visible
		{
			get { return User.IsWindowVisible(mHandle); }
		}

		public virtual Rectangle ScreenRectangle
		{
			get { return WindowHelper.GetScreenRectangle(mHandle); }
		}

		public virtual Rectangle GetScreenRectangle()
		{
			return ScreenRectangle;
		}

		/// <summary>
		/// The bounds of the window, relative to its parent's client area (to the screen for a top level window).
		/// </summary>
		public virtual Rectangle Bounds
		{
			get
			{
				Rectangle rect = ScreenRectangle;
				IntPtr parent = ParentHandle;
				if (parent != IntPtr.Zero && (Style & WS_CHILD) != 0)
				{
					POINT pt = new POINT { x = rect.Left, y = rect.Top };
					NativeMethods.ScreenToClient(parent, ref pt);
					rect.Location = new Point(pt.x, pt.y);
				}
				return rect;
			}
			set { User.MoveWindow(mHandle, value.X, value.Y, value.Width, value.Height, true); }
		}

		public virtual Rectangle ClientRectangle
		{
			get
			{
				RECT rect = new RECT();
				User.GetClientRect(mHandle, ref rect);
				return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
			}
		}

		public int Left
		{
			get { return Bounds.Left; }
			set { Rectangle b = Bounds; b.X = value; Bounds = b; }
		}

		public int Top
		{
			get { return Bounds.Top; }
			set { Rectangle b = Bounds; b.Y = value; Bounds = b; }
		}

		public int Width
		{
			get { return Bounds.Width; }
			set { Rectangle b = Bounds; b.Width = value; Bounds = b; }
		}

		public int Height
		{
			get { return Bounds.Height; }
			set { Rectangle b = Bounds; b.Height = value; Bounds = b; }
		}

		public int Right
		{
			get { return Bounds.Right; }
		}

		public int Bottom
		{
			get { return Bounds.Bottom; }
		}

		public Point Location
		{
			get { return Bounds.Location; }
			set { Rectangle b = Bounds; b.Location = value; Bounds = b; }
		}

		public Size Size
		{
			get { return Bounds.Size; }
			set { Rectangle b = Bounds; b.Size = value; Bounds = b; }
		}

		public virtual Image GetScreenShot()
		{
			return GetScreenShot(false);
		}

		/// <summary>
		/// Copies the window's area of the screen; optionally outlines it.
		/// </summary>
		public virtual Image GetScreenShot(bool drawRectangle)
		{
			Rectangle rect = ScreenRectangle;
			if (rect.Width <= 0 || rect.Height <= 0)
				return null;

			Bitmap bitmap = new Bitmap(rect.Width, rect.Height);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.CopyFromScreen(rect.Location, Point.Empty, rect.Size);
				if (drawRectangle)
				{
					using (Pen pen = new Pen(Color.Red, 2))
						g.DrawRectangle(pen, 1, 1, rect.Width - 2, rect.Height - 2);
				}
			}
			return bitmap;
		}
		#endregion

		#region IControlTarget
		public virtual bool Enabled
		{
			get { return (Style & WS_DISABLED) == 0; }
			set
			{
				NativeMethods.EnableWindow(mHandle, value);
				FireEvent(EnabledChangedEvent, EventArgs.Empty);
			}
		}

		public virtual bool Focused
		{
			get { return WindowMethods.GetFocusedWindow() == mHandle; }
		}

		public virtual void Activate()
		{
			SetForegroundWindow();
			FireEvent(ActivatedEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Gives the window the keyboard focus, attaching to the input of its thread for the call.
		/// </summary>
		public virtual void Focus()
		{
			int pid = 0;
			int targetThread = User.GetWindowThreadProcessId(mHandle, ref pid);
			int thisThread = NativeMethods.GetCurrentThreadId();
			bool attached = targetThread != thisThread && User.AttachThreadInput(thisThread, targetThread, 1);
			try
			{
				NativeMethods.SetFocus(mHandle);
			}
			finally
			{
				if (attached)
					User.AttachThreadInput(thisThread, targetThread, 0);
			}
		}

		public virtual void Hide()
		{
			User.ShowWindow(mHandle, SW_HIDE);
			FireEvent(HiddenEvent, EventArgs.Empty);
		}

		public virtual void Show()
		{
			User.ShowWindow(mHandle, SW_SHOW);
			FireEvent(ShownEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Reads the window text, at most bufferSize - 1 characters; a bufferSize of 0 or less reads all of it.
		/// </summary>
		public virtual string GetText(int bufferSize)
		{
			// WM_GETTEXT, unlike GetWindowText, also reads the text of controls of other processes.
			if (bufferSize <= 0)
				bufferSize = SendMessage(WM_GETTEXTLENGTH, 0, 0) + 1;

			StringBuilder text = new StringBuilder(bufferSize);
			SendMessage(WM_GETTEXT, bufferSize, text);
			return text.ToString();
		}

		public void PerformClick()
		{
			Point center = CenterOfClient();
			PerformClick(center.X, center.Y);
		}

		/// <summary>
		/// Posts a left button click at the client point; a handler of Clicking may cancel it.
		/// </summary>
		public virtual void PerformClick(int x, int y)
		{
			if (!RaiseCancelable(ClickingEvent))
				return;

			PostMouse(WM_LBUTTONDOWN, WM_LBUTTONUP, MK_LBUTTON, x, y);
			FireEvent(ClickEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Posts a left button click at the client point; the broker first gives the left button the key state
		/// (as GetKeyState reports it) that the window's thread sees while it handles the click.
		/// </summary>
		public virtual void PerformClick(int x, int y, int keyStatus)
		{
			if (!RaiseCancelable(ClickingEvent))
				return;

			PostMessage(BrokersInterop.WM_OS_SET_KEYBOARD_STATE, VK_LBUTTON, keyStatus);
			PostMouse(WM_LBUTTONDOWN, WM_LBUTTONUP, MK_LBUTTON, x, y);
			FireEvent(ClickEvent, EventArgs.Empty);
		}

		public bool PerformSynchronousClick()
		{
			return PerformSynchronousClick(DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousClick(int x, int y)
		{
			return PerformSynchronousClick(x, y, DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousClick(int timeout)
		{
			Point center = CenterOfClient();
			return PerformSynchronousClick(center.X, center.Y, timeout);
		}

		/// <summary>
		/// Sends a left button click at the client point and returns whether the window answered in time.
		/// </summary>
		public virtual bool PerformSynchronousClick(int x, int y, int timeout)
		{
			if (!RaiseCancelable(ClickingEvent))
				return false;

			bool done = SendMouse(WM_LBUTTONDOWN, WM_LBUTTONUP, MK_LBUTTON, x, y, timeout);
			FireEvent(ClickEvent, EventArgs.Empty);
			return done;
		}

		public void PerformDoubleClick()
		{
			Point center = CenterOfClient();
			PerformDoubleClick(center.X, center.Y);
		}

		public virtual void PerformDoubleClick(int x, int y)
		{
			if (!RaiseCancelable(DoubleClickingEvent))
				return;

			PostMouse(WM_LBUTTONDOWN, WM_LBUTTONUP, MK_LBUTTON, x, y);
			PostMouse(WM_LBUTTONDBLCLK, WM_LBUTTONUP, MK_LBUTTON, x, y);
			FireEvent(DoubleClickEvent, EventArgs.Empty);
		}

		public bool PerformSynchronousDoubleClick()
		{
			return PerformSynchronousDoubleClick(DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousDoubleClick(int x, int y)
		{
			return PerformSynchronousDoubleClick(x, y, DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousDoubleClick(int timeout)
		{
			Point center = CenterOfClient();
			return PerformSynchronousDoubleClick(center.X, center.Y, timeout);
		}

		public virtual bool PerformSynchronousDoubleClick(int x, int y, int timeout)
		{
			if (!RaiseCancelable(DoubleClickingEvent))
				return false;

			bool done = SendMouse(WM_LBUTTONDOWN, WM_LBUTTONUP, MK_LBUTTON, x, y, timeout)
				&& SendMouse(WM_LBUTTONDBLCLK, WM_LBUTTONUP, MK_LBUTTON, x, y, timeout);
			FireEvent(DoubleClickEvent, EventArgs.Empty);
			return done;
		}

		public void PerformRightClick()
		{
			Point center = CenterOfClient();
			PerformRightClick(center.X, center.Y);
		}

		public virtual void PerformRightClick(int x, int y)
		{
			if (!RaiseCancelable(RightClickingEvent))
				return;

			PostMouse(WM_RBUTTONDOWN, WM_RBUTTONUP, MK_RBUTTON, x, y);
			FireEvent(RightClickEvent, EventArgs.Empty);
		}

		public bool PerformSynchronousRightClick()
		{
			return PerformSynchronousRightClick(DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousRightClick(int x, int y)
		{
			return PerformSynchronousRightClick(x, y, DefaultSynchronousTimeout);
		}

		public bool PerformSynchronousRightClick(int timeout)
		{
			Point center = CenterOfClient();
			return PerformSynchronousRightClick(center.X, center.Y, timeout);
		}

		public virtual bool PerformSynchronousRightClick(int x, int y, int timeout)
		{
			if (!RaiseCancelable(RightClickingEvent))
				return false;

			bool done = SendMouse(WM_RBUTTONDOWN, WM_RBUTTONUP, MK_RBUTTON, x, y, timeout);
			FireEvent(RightClickEvent, EventArgs.Empty);
			return done;
		}

		/// <summary>
		/// Sends keys to the window, optionally giving it the focus first.
		/// </summary>
		public virtual void SendKeys(string keys, bool focus)
		{
			if (focus)
			{
				Activate();
				Focus();
			}
			System.Windows.Forms.SendKeys.SendWait(keys);
		}

		public virtual void PerformEnter()
		{
			PostMessage(WM_KEYDOWN, VK_RETURN, 0);
			PostMessage(WM_CHAR, VK_RETURN, 0);
			PostMessage(WM_KEYUP, VK_RETURN, 0);
		}

		public void ShowContextMenu()
		{
			Point center = CenterOfClient();
			ShowContextMenu(center.X, center.Y);
		}

		/// <summary>
		/// Asks the window for its context menu at the client point.
		/// </summary>
		public virtual void ShowContextMenu(int x, int y)
		{
			Point screen = ClientToScreenPoint(new Point(x, y));
			PostMessage(WM_CONTEXTMENU, mHandle, new IntPtr(MakeLParam(screen.X, screen.Y)));
		}

		public void ShowTooltip(string text, string title, ToolTipIcon icon, Color textColor, Color backgroundColor, ToolTipAnchorPosition anchorPosition, int maxWidth)
		{
			ShowTooltip(text, title, icon, textColor, backgroundColor, anchorPosition, maxWidth, ScreenRectangle);
		}

		/// <summary>
		/// Shows a balloon next to the rectangle (screen co-ordinates) on the side the anchor names.
		/// </summary>
		public virtual void ShowTooltip(string text, string title, ToolTipIcon icon, Color textColor, Color backgroundColor, ToolTipAnchorPosition anchorPosition, int maxWidth, Rectangle rectangle)
		{
			HideTooltip();
			if (mToolTip == null)
				mToolTip = new ToolTip { IsBalloon = true };

			mToolTip.ToolTipTitle = title ?? string.Empty;
			mToolTip.ToolTipIcon = icon;
			mToolTip.ForeColor = textColor;
			mToolTip.BackColor = backgroundColor;

			NativeWindow owner = new NativeWindow();
			owner.AssignHandle(mHandle);
			Point screen;
			switch (anchorPosition)
			{
				case ToolTipAnchorPosition.TopRight:
					screen = new Point(rectangle.Right, rectangle.Top);
					break;
				case ToolTipAnchorPosition.BottomLeft:
					screen = new Point(rectangle.Left, rectangle.Bottom);
					break;
				default:
					screen = new Point(rectangle.Right, rectangle.Bottom);
					break;
			}
			Rectangle window = ScreenRectangle;
			mToolTip.Show(text ?? string.Empty, owner, screen.X - window.Left, screen.Y - window.Top);
			owner.ReleaseHandle();
		}

		public virtual void HideTooltip()
		{
			if (mToolTip != null)
				mToolTip.RemoveAll();
		}

		public virtual void DestroyTooltip()
		{
			if (mToolTip != null)
			{
				mToolTip.Dispose();
				mToolTip = null;
			}
		}
		#endregion

		#region Messages
		public IntPtr PostMessage(int uMsg, IntPtr wParam, IntPtr lParam)
		{
			return NativeMethods.PostMessageW(mHandle, uMsg, wParam, lParam) ? new IntPtr(1) : IntPtr.Zero;
		}

		public int PostMessage(int uMsg, int wParam, int lParam)
		{
			return User.PostMessage(mHandle, uMsg, new IntPtr(wParam), new IntPtr(lParam)) ? 1 : 0;
		}

		public IntPtr SendMessage(int uMsg, IntPtr wParam, IntPtr lParam)
		{
			return NativeMethods.SendMessageW(mHandle, uMsg, wParam, lParam);
		}

		public int SendMessage(int uMsg, int wParam, int lParam)
		{
			return User.SendMessage(mHandle, uMsg, wParam, lParam);
		}

		protected IntPtr SendMessage(int uMsg, IntPtr wParam, string lParam)
		{
			return NativeMethods.SendMessageString(mHandle, uMsg, wParam, lParam);
		}

		public int SendMessage(int uMsg, int wParam, IntPtr lParam)
		{
			return NativeMethods.SendMessageW(mHandle, uMsg, new IntPtr(wParam), lParam).ToInt32();
		}

		public int SendMessage(int uMsg, IntPtr wParam, int lParam)
		{
			return NativeMethods.SendMessageW(mHandle, uMsg, wParam, new IntPtr(lParam)).ToInt32();
		}

		public int SendMessage(WM uMsg, int wParam, int lParam)
		{
			return SendMessage((int)uMsg, wParam, lParam);
		}

		/// <summary>
		/// Sends a message whose lParam is a text buffer (the window writes into it, or reads it).
		/// </summary>
		public int SendMessage(int uMsg, int wParam, StringBuilder lParam)
		{
			return NativeMethods.SendMessageBuffer(mHandle, uMsg, new IntPtr(wParam), lParam).ToInt32();
		}

		/// <summary>
		/// Posts the parent the WM_COMMAND notification this control sends when the user changes it.
		/// </summary>
		public void PostCommandMessage(IntPtr hwndParent, int notifyCode)
		{
			PostCommandMessage(hwndParent, notifyCode, ControlId);
		}

		/// <summary>
		/// Posts the parent a WM_COMMAND notification with the given code and control (or command) id.
		/// </summary>
		public void PostCommandMessage(IntPtr hwndParent, int notifyCode, int id)
		{
			NativeMethods.PostMessageW(hwndParent, WM_COMMAND, new IntPtr(MakeLParam(id, notifyCode)), mHandle);
		}

		/// <summary>
		/// Has the broker send the parent the WM_NOTIFY notification with the given code from this control.
		/// </summary>
		public int SendNotificationMessage(IntPtr hwndParent, int code)
		{
			return NativeMethods.SendMessageW(mHandle, BrokersInterop.WM_OS_SEND_NOTIFY, new IntPtr(code), hwndParent).ToInt32();
		}

		public virtual void SetForegroundWindow()
		{
			if (WindowHelper.IsMinimized(mHandle))
				User.OpenIcon(mHandle);

			User.SetForegroundWindow(mHandle);
			FireEvent(ForegroundWindowSetEvent, new WindowEventArgs(this));
		}

		/// <summary>
		/// The top level form this window is part of (itself if it is one).
		/// </summary>
		public virtual IWindow GetTopParentForm()
		{
			IWindow window = this;
			while (window.Parent != null && window.WindowType == WindowType.Child)
				window = window.Parent;

			return window;
		}
		#endregion

		#region Notifications from the process
		/// <summary>
		/// The handler that parses the custom messages of this window; none by default.
		/// </summary>
		protected virtual ICustomMessageHandler GetCustomMessageHandler()
		{
			return null;
		}

		internal ICustomMessageHandler CustomMessageHandler
		{
			get { return GetCustomMessageHandler(); }
		}

		/// <summary>
		/// Asks the broker to report the messages of this window, once.
		/// </summary>
		protected void AttachWindow()
		{
			if (!mWindowAttached && mHandle != IntPtr.Zero)
			{
				NativeMethods.SendMessageW(mHandle, BrokersInterop.WM_OS_ATTACH_WINDOW, IntPtr.Zero, IntPtr.Zero);
				mWindowAttached = true;
			}
		}

		/// <summary>
		/// Adds a handler of an event that the window's messages raise; the window's messages are reported from then on.
		/// </summary>
		protected void AttachWindowAndAddEventHandler(object key, Delegate handler)
		{
			AttachWindow();
			AddEventHandler(key, handler);
		}

		/// <summary>
		/// True when the window's messages are worth processing: the target is attached to a control or a handler
		/// asked for them.
		/// </summary>
		protected bool ShouldProcessMessages
		{
			get { return IsAttached || mWindowAttached; }
		}

		protected void FireWindowsMessageProcessedEvent(WindowsMessageEventArgs args)
		{
			FireEvent(WindowsMessageProcessedEvent, args);
		}

		public virtual void OnWindowsMessageReceived(WindowsMessageEventArgs args)
		{
			FireEvent(WindowsMessageReceivedEvent, args);
		}

		public virtual void OnWindowsMessageProcessed(WindowsMessageEventArgs args)
		{
			FireEvent(WindowsMessageProcessedEvent, args);
		}

		public virtual void OnCustomMessageReceived(ref Message m)
		{
			CustomMessageEventHandler handler = Events[CustomMessageReceivedEvent] as CustomMessageEventHandler;
			if (handler != null)
				handler(this, ref m);
		}

		public virtual void OnCustomIpcMessageReceived(uint applicationId, uint messageId, object messageData, bool messageUnmarshalled)
		{
		}

		public virtual void OnContextMenuOpened(WindowsContextMenuEventArgs args)
		{
			FireEvent(WindowsContextMenuOpenedEvent, args);
		}

		public virtual void OnContextMenuClosed(WindowsContextMenuEventArgs args)
		{
			FireEvent(WindowsContextMenuClosedEvent, args);
		}

		public virtual void OnKeyDown(KeyEventArgs args)
		{
			FireEvent(KeyDownEvent, args);
		}

		public virtual void OnKeyUp(KeyEventArgs args)
		{
			FireEvent(KeyUpEvent, args);
		}

		public virtual void OnKeyPress(KeyPressEventArgs args)
		{
			FireEvent(KeyPressEvent, args);
		}

		protected virtual void OnMouseDown(MouseEventArgs args)
		{
			FireEvent(MouseDownEvent, args);
		}

		/// <summary>
		/// Raises MouseUp; returns true (the button up was handled).
		/// </summary>
		protected virtual bool OnMouseUp(MouseEventArgs args)
		{
			FireEvent(MouseUpEvent, args);
			return true;
		}

		protected virtual void OnTextChanged(EventArgs args)
		{
			FireEvent(TextChangedEvent, args);
		}

		protected virtual void OnUserModified(EventArgs args)
		{
			FireEvent(UserModifiedEvent, args);
		}

		protected virtual void OnGotFocus(EventArgs args)
		{
			FireEvent(GotFocusEvent, args);
		}

		protected virtual void OnLostFocus(EventArgs args)
		{
			FireEvent(LostFocusEvent, args);
		}

		protected virtual void OnVisibleChanged(EventArgs args)
		{
			FireEvent(VisibleChangedEvent, args);
		}

		protected virtual void OnSizeChanged(EventArgs args)
		{
			FireEvent(SizeChangedEvent, args);
		}

		protected virtual void OnStyleChanged(EventArgs args)
		{
			FireEvent(StyleChangedEvent, args);
		}

		/// <summary>
		/// The window is being destroyed: from now on no match is attempted on it.
		/// </summary>
		public virtual void NotifyDestroy()
		{
			mIsDestroying = true;
		}

		public virtual void NotifyReparent()
		{
			OnReparented();
		}
		#endregion

		#region ITargetProvider
		/// <summary>
		/// The child window targets that a control may match.
		/// </summary>
		public virtual ICollection GetTargets(IControl control)
		{
			return GetTargets(control, out GetTargetsWarning warning);
		}

		public virtual ICollection GetTargets(IControl control, out GetTargetsWarning warning)
		{
			warning = default(GetTargetsWarning);
			ArrayList targets = new ArrayList(mWindows.Count);
			foreach (IWindow window in mWindows)
				targets.Add(window);

			return targets;
		}
		#endregion

		#region IComparable
		/// <summary>
		/// Orders windows by their creation sequence.
		/// </summary>
		public override int CompareTo(object obj)
		{
			IWindow other = obj as IWindow;
			if (other == null)
				return 1;

			return mCreateSequence.CompareTo(other.CreateSequence);
		}
		#endregion

		#region Events
		public event WindowsMessageEventHandler WindowsMessageReceived
		{
			add { AddEventHandler(WindowsMessageReceivedEvent, value); }
			remove { RemoveEventHandler(WindowsMessageReceivedEvent, value); }
		}

		public event WindowsMessageEventHandler WindowsMessageProcessed
		{
			add { AddEventHandler(WindowsMessageProcessedEvent, value); }
			remove { RemoveEventHandler(WindowsMessageProcessedEvent, value); }
		}

		public event CustomMessageEventHandler CustomMessageReceived
		{
			add { AddEventHandler(CustomMessageReceivedEvent, value); }
			remove { RemoveEventHandler(CustomMessageReceivedEvent, value); }
		}

		public event WindowsContextMenuEventHandler WindowsContextMenuOpened
		{
			add { AddEventHandler(WindowsContextMenuOpenedEvent, value); }
			remove { RemoveEventHandler(WindowsContextMenuOpenedEvent, value); }
		}

		public event WindowsContextMenuEventHandler WindowsContextMenuClosed
		{
			add { AddEventHandler(WindowsContextMenuClosedEvent, value); }
			remove { RemoveEventHandler(WindowsContextMenuClosedEvent, value); }
		}

		public event WindowEventHandler ForegroundWindowSet
		{
			add { AddEventHandler(ForegroundWindowSetEvent, value); }
			remove { RemoveEventHandler(ForegroundWindowSetEvent, value); }
		}

		public event EventHandler SizeChanged
		{
			add { AddEventHandler(SizeChangedEvent, value); }
			remove { RemoveEventHandler(SizeChangedEvent, value); }
		}

		public event EventHandler StyleChanged
		{
			add { AddEventHandler(StyleChangedEvent, value); }
			remove { RemoveEventHandler(StyleChangedEvent, value); }
		}

		public event EventHandler Activated
		{
			add { AddEventHandler(ActivatedEvent, value); }
			remove { RemoveEventHandler(ActivatedEvent, value); }
		}

		public event EventHandler Click
		{
			add { AddEventHandler(ClickEvent, value); }
			remove { RemoveEventHandler(ClickEvent, value); }
		}

		public event CancelEventHandler Clicking
		{
			add { AddEventHandler(ClickingEvent, value); }
			remove { RemoveEventHandler(ClickingEvent, value); }
		}

		public event EventHandler DoubleClick
		{
			add { AddEventHandler(DoubleClickEvent, value); }
			remove { RemoveEventHandler(DoubleClickEvent, value); }
		}

		public event CancelEventHandler DoubleClicking
		{
			add { AddEventHandler(DoubleClickingEvent, value); }
			remove { RemoveEventHandler(DoubleClickingEvent, value); }
		}

		public event EventHandler RightClick
		{
			add { AddEventHandler(RightClickEvent, value); }
			remove { RemoveEventHandler(RightClickEvent, value); }
		}

		public event CancelEventHandler RightClicking
		{
			add { AddEventHandler(RightClickingEvent, value); }
			remove { RemoveEventHandler(RightClickingEvent, value); }
		}

		public event EventHandler EnabledChanged
		{
			add { AddEventHandler(EnabledChangedEvent, value); }
			remove { RemoveEventHandler(EnabledChangedEvent, value); }
		}

		public event EventHandler GotFocus
		{
			add { AddEventHandler(GotFocusEvent, value); }
			remove { RemoveEventHandler(GotFocusEvent, value); }
		}

		public event EventHandler LostFocus
		{
			add { AddEventHandler(LostFocusEvent, value); }
			remove { RemoveEventHandler(LostFocusEvent, value); }
		}

		public event KeyEventHandler KeyDown
		{
			add { AddEventHandler(KeyDownEvent, value); }
			remove { RemoveEventHandler(KeyDownEvent, value); }
		}

		public event KeyEventHandler KeyUp
		{
			add { AddEventHandler(KeyUpEvent, value); }
			remove { RemoveEventHandler(KeyUpEvent, value); }
		}

		public event KeyPressEventHandler KeyPress
		{
			add { AddEventHandler(KeyPressEvent, value); }
			remove { RemoveEventHandler(KeyPressEvent, value); }
		}

		public event EventHandler TextChanged
		{
			add { AddEventHandler(TextChangedEvent, value); }
			remove { RemoveEventHandler(TextChangedEvent, value); }
		}

		public event EventHandler UserModified
		{
			add { AddEventHandler(UserModifiedEvent, value); }
			remove { RemoveEventHandler(UserModifiedEvent, value); }
		}

		public event EventHandler VisibleChanged
		{
			add { AddEventHandler(VisibleChangedEvent, value); }
			remove { RemoveEventHandler(VisibleChangedEvent, value); }
		}

		public event EventHandler Hidden
		{
			add { AddEventHandler(HiddenEvent, value); }
			remove { RemoveEventHandler(HiddenEvent, value); }
		}

		public event EventHandler Shown
		{
			add { AddEventHandler(ShownEvent, value); }
			remove { RemoveEventHandler(ShownEvent, value); }
		}

		public event MouseEventHandler MouseDown
		{
			add { AddEventHandler(MouseDownEvent, value); }
			remove { RemoveEventHandler(MouseDownEvent, value); }
		}

		public event MouseEventHandler MouseUp
		{
			add { AddEventHandler(MouseUpEvent, value); }
			remove { RemoveEventHandler(MouseUpEvent, value); }
		}

		public event EventHandler<CutCopyPasteEventArgs> Cut
		{
			add { AddEventHandler(CutEvent, value); }
			remove { RemoveEventHandler(CutEvent, value); }
		}

		public event EventHandler<CutCopyPasteEventArgs> Copy
		{
			add { AddEventHandler(CopyEvent, value); }
			remove { RemoveEventHandler(CopyEvent, value); }
		}

		public event EventHandler<CutCopyPasteEventArgs> Paste
		{
			add { AddEventHandler(PasteEvent, value); }
			remove { RemoveEventHandler(PasteEvent, value); }
		}
		#endregion

		#region Disposal
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				DestroyTooltip();
				mInitializedSignal.Close();
			}
			base.Dispose(disposing);
		}

		public override string ToString()
		{
			return string.Format("{0} [{1}]", WindowHelper.HwndToString(mHandle), GetType().Name);
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Raises a cancelable event; returns false if a handler cancelled it.
		/// </summary>
		private bool RaiseCancelable(object key)
		{
			CancelEventArgs args = new CancelEventArgs();
			FireEvent(key, args);
			return !args.Cancel;
		}

		private Point CenterOfClient()
		{
			Rectangle client = ClientRectangle;
			return new Point(client.Width / 2, client.Height / 2);
		}

		private Point ClientToScreenPoint(Point client)
		{
			POINT pt = new POINT { x = client.X, y = client.Y };
			NativeMethods.ClientToScreen(mHandle, ref pt);
			return new Point(pt.x, pt.y);
		}

		protected static int MakeLParam(int low, int high)
		{
			return WindowMethods.MakeLParam(low, high);
		}

		private void PostMouse(int downMsg, int upMsg, int buttons, int x, int y)
		{
			int lParam = MakeLParam(x, y);
			PostMessage(downMsg, buttons, lParam);
			PostMessage(upMsg, 0, lParam);
		}

		private bool SendMouse(int downMsg, int upMsg, int buttons, int x, int y, int timeout)
		{
			IntPtr lParam = new IntPtr(MakeLParam(x, y));
			return NativeMethods.SendMessageTimeout(mHandle, downMsg, new IntPtr(buttons), lParam, NativeMethods.SMTO_ABORTIFHUNG, timeout, out IntPtr result) != IntPtr.Zero
				&& NativeMethods.SendMessageTimeout(mHandle, upMsg, IntPtr.Zero, lParam, NativeMethods.SMTO_ABORTIFHUNG, timeout, out result) != IntPtr.Zero;
		}

		#endregion
	}
}
