using System;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Remoting;
using NativeMethods = RaltaRix.Adapters.Windows.Win32.NativeMethods;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// A window of the browser, as the browser extension reports it. Its window handle is not reported: it is
    /// found once among the browser's top-level windows from the descriptor the browser gives of the window
    /// (position, size, state and title), and kept.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualBrowserFormTargetDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxItem(false)]
    public class VirtualBrowserFormTarget : VirtualControl, IBrowserWindow
    {
        private const string CLASS_NAME = nameof(VirtualBrowserFormTarget);
        private const int SW_MAXIMIZE = 3;
        private const int SW_MINIMIZE = 6;
        private const int SW_RESTORE = 9;
        private const int WM_CLOSE = 0x0010;

        private static readonly object ActivatedEvent = new object();
        private static readonly object ClosingEvent = new object();
        private static readonly object DeactivatedEvent = new object();
        private static readonly object GotForegroundEvent = new object();
        private static readonly object LostForegroundEvent = new object();
        private static readonly object FormLostFocusEvent = new object();

        private DateTime mCreationDateTime;
        private nint mCachedHandle;

        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "BrowserWindow"; }
        }

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mCreationDateTime = DateTime.Now;
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>Gets the id the browser gives this window.</summary>
        [Browsable(false)]
        public int NativeWindowId
        {
            get { return int.TryParse(ID, out int windowId) ? windowId : 0; }
        }

        /// <summary>Gets the time this target was created.</summary>
        [Browsable(false)]
        public DateTime CreationDateTime
        {
            get { return mCreationDateTime; }
        }

        /// <summary>Gets the window handle found for this window, zero until it is found.</summary>
        [Browsable(false)]
        public nint CachedHandle
        {
            get { return mCachedHandle; }
        }

        /// <summary>
        /// The handle of the browser window: once found from the browser's descriptor of the window, the same.
        /// </summary>
        public override nint GetHandle()
        {
            if (mCachedHandle == IntPtr.Zero)
            {
                mCachedHandle = FindBrowserWindow();
            }
            return mCachedHandle;
        }

        [Browsable(false)]
        public bool IsMinimized
        {
            get { return WindowHelper.IsMinimized(Handle); }
        }

        [Browsable(false)]
        public bool IsMaximized
        {
            get { return WindowHelper.IsMaximized(Handle); }
        }

        [Browsable(false)]
        public bool IsForeground
        {
            get { return Handle != IntPtr.Zero && User.GetForegroundWindow() == Handle; }
        }

        /// <summary>
        /// Asks the window to close; a handler of Closing may cancel it.
        /// </summary>
        public void Close()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(ClosingEvent, args);
            if (!args.Cancel)
                User.PostMessage(Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
        }

        public void Maximize()
        {
            User.ShowWindow(Handle, SW_MAXIMIZE);
        }

        public void Minimize()
        {
            User.ShowWindow(Handle, SW_MINIMIZE);
        }

        public void Restore()
        {
            User.ShowWindow(Handle, SW_RESTORE);
        }

        public void Move(int new_top, int new_left)
        {
            System.Drawing.Rectangle rectangle = WindowHelper.GetScreenRectangle(Handle);
            MoveAndResize(new_top, new_left, rectangle.Width, rectangle.Height);
        }

        public void Resize(int new_width, int new_height)
        {
            System.Drawing.Rectangle rectangle = WindowHelper.GetScreenRectangle(Handle);
            MoveAndResize(rectangle.Top, rectangle.Left, new_width, new_height);
        }

        public void MoveAndResize(int new_top, int new_left, int new_width, int new_height)
        {
            User.MoveWindow(Handle, new_left, new_top, new_width, new_height, true);
        }

        /// <summary>
        /// The next form of this adapter below this window in the z-order.
        /// </summary>
        public IFormBaseTarget GetFormBelow()
        {
            return FindForm(NativeMethods.GW_HWNDNEXT);
        }

        /// <summary>
        /// The next form of this adapter above this window in the z-order.
        /// </summary>
        public IFormBaseTarget GetFormAbove()
        {
            return FindForm(NativeMethods.GW_HWNDPREV);
        }

        /// <summary>
        /// The form of this adapter that is in the foreground, if it is attached to the prototype's control.
        /// </summary>
        public IFormBaseTarget GetActiveForm(ICloneableControl prototype)
        {
            IWindowsAdapter adapter = Adapter;
            if (adapter == null)
                return null;

            IFormBaseTarget form = adapter.GetWindow(User.GetForegroundWindow()) as IFormBaseTarget;
            if (form == null)
                return null;

            if (prototype != null && (!form.IsAttached || !ReferenceEquals(form.Control, prototype)))
                return null;

            return form;
        }

        public event EventHandler Activated
        {
            add { AddEventHandler(ActivatedEvent, value); }
            remove { RemoveEventHandler(ActivatedEvent, value); }
        }

        public event CancelEventHandler Closing
        {
            add { AddEventHandler(ClosingEvent, value); }
            remove { RemoveEventHandler(ClosingEvent, value); }
        }

        public event EventHandler Deactivated
        {
            add { AddEventHandler(DeactivatedEvent, value); }
            remove { RemoveEventHandler(DeactivatedEvent, value); }
        }

        public event EventHandler GotForeground
        {
            add { AddEventHandler(GotForegroundEvent, value); }
            remove { RemoveEventHandler(GotForegroundEvent, value); }
        }

        public event EventHandler LostForeground
        {
            add { AddEventHandler(LostForegroundEvent, value); }
            remove { RemoveEventHandler(LostForegroundEvent, value); }
        }

        public event FormLostFocusEventHandler FormLostFocus
        {
            add { AddEventHandler(FormLostFocusEvent, value); }
            remove { RemoveEventHandler(FormLostFocusEvent, value); }
        }

        private IFormBaseTarget FindForm(int direction)
        {
            IWindowsAdapter adapter = Adapter;
            if (adapter == null)
                return null;

            for (IntPtr hwnd = NativeMethods.GetWindow(Handle, direction); hwnd != IntPtr.Zero; hwnd = NativeMethods.GetWindow(hwnd, direction))
            {
                IFormBaseTarget form = adapter.GetWindow(hwnd) as IFormBaseTarget;
                if (form != null)
                    return form;
            }
            return null;
        }

        private nint FindBrowserWindow()
        {
            string method = $"{CLASS_NAME}.{nameof(FindBrowserWindow)}";
            VirtualBrowserTarget browser = VirtualControlContainer as VirtualBrowserTarget;
            IBrowserWindowFinderProvider finderProvider = Adapter as IBrowserWindowFinderProvider;
            if (browser == null || finderProvider == null)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, this, $"{method}: No browser or no window finder for window {NativeWindowId}");
                return IntPtr.Zero;
            }

            BrowserWindowDescriptor descriptor = browser.GetBrowserWindowDescriptor(NativeWindowId);
            IBrowserWindowFinder finder = finderProvider.GetBrowserWindowFinder(Trace, false, false);
            return descriptor != null && finder != null ? finder.FindBrowserWindow(descriptor) : IntPtr.Zero;
        }

        private void Trace(TraceLevel traceLevel, string message)
        {
            switch (traceLevel)
            {
                case TraceLevel.Error:
                    Diagnostic.TraceError(TraceCategory.WEB, Adapter, this, message);
                    break;
                case TraceLevel.Warning:
                    Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, this, message);
                    break;
                case TraceLevel.Info:
                    Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this, message);
                    break;
                default:
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, message);
                    break;
            }
        }
    }
}
