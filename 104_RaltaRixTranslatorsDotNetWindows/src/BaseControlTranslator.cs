using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Timer = System.Windows.Forms.Timer;

namespace RaltaRix.Translators.DotNet.WindowsForms {
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class BaseControlTranslator : BaseDotNetTranslator {
        delegate void ShowContextMenuDelg(System.Windows.Forms.Control control, int x, int y);
        private static readonly IntPtr DPI_AWARENESS_CONTEXT_SYSTEM_AWARE = new IntPtr(-2);
        [DllImport("user32.dll")]
        static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);
        
        private OSWindowProcEx mMessageWindowProc;

        [DllImport("user32.dll", SetLastError = true)]
        static extern bool GetWindowRect(IntPtr hwnd, ref RECT lpRect);

        protected Dictionary<uint,string> mMessageEvents = new Dictionary<uint, string>
        {
            { (uint)WindowMessages.WM_COPY, "Copy" },
            { (uint)WindowMessages.WM_CUT, "Cut" },
            { (uint)WindowMessages.WM_PASTE, "Paste" },
            { (uint)WindowMessages.WM_LBUTTONUP, "Clicking" },
            { (uint)WindowMessages.WM_LBUTTONDBLCLK, "DoubleClicking" },
            { (uint)WindowMessages.WM_RBUTTONUP, "RightClicking" },
            { (uint)WindowMessages.WM_RBUTTONDBLCLK, "RightDoubleClicking" },
            { (uint)WindowMessages.WM_MBUTTONUP, "MiddleClicking" },
            { (uint)WindowMessages.WM_MBUTTONDBLCLK, "MiddleDoubleClicking" },
        };
        private int MK_LBUTTON = 0x0001;
        private int MK_RBUTTON = 0x0002;
        private int MK_MBUTTON = 0x0010;

        public BaseControlTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) {
            mMessageWindowProc = WindowEventMessageProcEx;
        }
        #region ITranslatorHandler
        /// <summary>
        /// Gets whether the supplied object is supported.
        /// </summary>
        /// <param name="o">The actual object or null</param>
        /// <returns>True if supported; else false</returns>
        public override bool Supports( object o ) {
            if ( o == null )
                return false;
            if ( o is Control )
                return true;
            return false;
        }

        public override bool GetSupportsDirectHighlighting(ref ObjectUri o) {
            return true;
        }
        public override void Highlight(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );

            Invert(control.Handle,new Rectangle(0, 0, control.Width, control.Height ));
        }
        public override void UnHighlight(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );

            Invert(control.Handle,new Rectangle(0, 0, control.Width, control.Height ));
        }
        public override void Activate(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId(o.Id) as System.Windows.Forms.Control;
            if (control == null)
                throw new ArgumentNullException("o");
			
            control.Select();

            bool phase1 = true;
            ScoutInterop.ExecuteSetForegroundWindow(GetTopParentForm(control).Handle, ref phase1);
        }
        public override void Attach(ref ObjectUri o) {
            return;
        }
        public override void Detach(ref ObjectUri o) {
            return;
        }
        public override void Focus(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
    		if ( control != null ) {
    			control.Focus();
    		}
        }
        public override int GetBottom(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Bottom;
        }
        public override Rectangle GetBounds(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Bounds;
        }
        public override Rectangle GetClientRectangle(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.ClientRectangle;
        }
        public override bool GetEnabled(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Enabled;
        }
        public override string GetFileReferences(ref ObjectUri o) {
            return string.Empty;
        }

        public override bool GetFocused(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Focused;
        }
        public override int GetHeight(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Height;
        }
        public override string GetId(ref ObjectUri o) {
            return string.Empty;
        }
        public override ObjectUri[] GetLabels(ref ObjectUri o, ObjectUri[] peers, LocationMode mode, int tolerance) {
            ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "BaseControlTranslator.GetLabels() Object to match: {0}, peers count {1}", o.Id, peers.Length);
            var matches = new List<ObjectUri>();
            for (int i = 0; i < peers.Length; i++)
            {
                switch (mode)
                {
                    case LocationMode.Left:
                        if (Math.Abs(GetLeft(ref o) - GetRight(ref peers[i])) < tolerance 
                            && GetTop(ref o) < GetBottom(ref peers[i]) 
                            && GetBottom(ref o) > GetTop(ref peers[i]))
                        {
                            matches.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Above:
                        if (Math.Abs(GetTop(ref o) - GetBottom(ref peers[i])) < tolerance 
                            && GetLeft(ref o) < GetRight(ref peers[i]) 
                            && GetRight(ref o) > GetLeft(ref peers[i]))
                        {
                            matches.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Below:
                        if (Math.Abs(GetTop(ref peers[i]) - GetBottom(ref o)) < tolerance 
                            && GetLeft(ref o) < GetRight(ref peers[i]) 
                            && GetRight(ref o) > GetLeft(ref peers[i]))
                        {
                            matches.Add(peers[i]);
                        }
                        break;
                    case LocationMode.Right:
                        if (Math.Abs(GetLeft(ref peers[i]) - GetRight(ref o)) < tolerance 
                            && GetTop(ref o) < GetBottom(ref peers[i]) 
                            && GetBottom(ref o) > GetTop(ref peers[i]))
                        {
                            matches.Add(peers[i]);
                        }
                        break;
                    default:
                        throw new ArgumentException($"{"BaseControlTranslator.GetLabels() Unsupported LocationMode"}{mode.ToString()}");
                }
            }
            ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "BaseControlTranslator.GetLabels() Found {0} matches", matches.Count);
            return matches.ToArray();
        }
        public override int GetLeft(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Left;
        }
        public override string GetName(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Name;
        }
        public override int GetRight(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Right;
        }
        public override Rectangle GetScreenRectangle(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );

            IntPtr previousDpiContext = SetThreadDpiAwarenessContext(DPI_AWARENESS_CONTEXT_SYSTEM_AWARE);
            RECT lpRect = new RECT();
            GetWindowRect(control.Handle, ref lpRect);
            SetThreadDpiAwarenessContext(previousDpiContext);
            return new Rectangle(lpRect.Left, lpRect.Top, lpRect.Right - lpRect.Left, lpRect.Bottom - lpRect.Top);
        }
        public override string GetText(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Text ?? string.Empty;
        }

        public override string GetTextBuffer(ref ObjectUri o, int bufferSize) {
            var text = GetText(ref o);
            if (text != null && text.Length > bufferSize)
            {
                return text.Substring(0, bufferSize);
            }

            return text;
        }

        public override int GetTop(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Top;
        }
        public override string GetVirtualClassName(ref ObjectUri o)
        {
            ulong objectId = o.Id;
            object obj = mVirtualBroker.GetObjectFromId(objectId);
            return obj.GetType().Name;
        }
        public override bool GetVisible(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentException( string.Format( "Control for ID {0:X} not found", o.Id ) );
            return control.Visible;
        }
        public override int GetWidth(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            return control.Width;
        }

        public override void Hide(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control != null )
                control.Hide();
        }
        public override void PerformClick(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            var p = GetCenterPoint( control );
            OnPerformMouseClick( control, MouseButtons.Left, 1, p.X, p.Y );
        }
        public override void PerformClickXY(ref ObjectUri o, int x, int y) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformMouseClick( control, MouseButtons.Left, 1, x, y);
        }
        public override void PerformDoubleClick(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            var p = GetCenterPoint( control );
            OnPerformMouseClick( control, MouseButtons.Left, 2, p.X, p.Y );
        }
        public override void PerformDoubleClickXY(ref ObjectUri o, int x, int y) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformMouseClick( control, MouseButtons.Left, 2, x, y);
        }

        public override void PerformRightClick(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformMouseClick( control, MouseButtons.Right, 1 );            
        }
        public override void PerformRightClickXY(ref ObjectUri o, int x, int y) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformMouseClick( control, MouseButtons.Right, 1, x, y);            
        }
        public override bool PerformSynchronousClick(ref ObjectUri o, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            var p = GetCenterPoint( control );
            PerformSynchronousClickXY( ref o,p.X,p.Y, semaphore );
            return true;
        }
        public override bool PerformSynchronousClickXY(ref ObjectUri o, int x, int y, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformSynchronousMouseClick( control, MouseButtons.Left, 1, x, y, semaphore );
            return true;
        }
        public override bool PerformSynchronousDoubleClick(ref ObjectUri o, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            var p = GetCenterPoint( control );
            PerformSynchronousDoubleClickXY( ref o,p.X,p.Y, semaphore );
            return true;
        }
        public override bool PerformSynchronousDoubleClickXY(ref ObjectUri o, int x, int y, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformSynchronousMouseClick( control, MouseButtons.Left, 2, x, y, semaphore );
            return true;
        }

        public override bool PerformSynchronousRightClick(ref ObjectUri o, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            var p = GetCenterPoint( control );
            PerformSynchronousRightClickXY( ref o,p.X,p.Y, semaphore );
            return true;
        }
        public override bool PerformSynchronousRightClickXY(ref ObjectUri o, int x, int y, string semaphore) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformSynchronousMouseClick( control, MouseButtons.Right, 1, x, y, semaphore );
            return true;
        }
        public override void SendKeys(ref ObjectUri o, string keys, string semaphore) {
            EventWaitHandle handle = null;
            try {
                handle = GetEventWaitHandle( semaphore );
            }
            catch ( Exception ex ) {
                throw new ApplicationException( "Unable to create event for synchronous SendKeys.", ex );
            }

            System.Windows.Forms.Control c = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( c == null )
                throw new ArgumentNullException( "o" );

            SendKeysHelper.SendKeys( c, keys );

            handle.Set();
        }
        public override void SetBounds(ref ObjectUri o, ref Rectangle value) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            control.SetBounds( value.X, value.Y, value.Width, value.Height );
        }
        public override void SetEnabled(ref ObjectUri o, bool value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Enabled = value;
        }
        public override void SetHeight(ref ObjectUri o, int value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Height = value;
        }
        public override void SetLeft(ref ObjectUri o, int value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Left = value;
        }
        public override void SetText(ref ObjectUri o, string value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null ) {
                control.Text = value;
            }
        }
        
        public override void SetTop(ref ObjectUri o, int value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Top = value;
        }
        public override void SetVisible(ref ObjectUri o, bool value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Visible = value;
        }
        public override void SetWidth(ref ObjectUri o, int value) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Width = value;
        }
        public override void Show(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control != null )
                control.Show();
        }
        public override void ShowContextMenu(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            
            var p = GetCenterPoint( control );
		    control.BeginInvoke( new ShowContextMenuDelg( OnShowContextMenu ), control, p.X, p.Y );
        }
        public override void ShowContextMenuXY(ref ObjectUri o, int x, int y) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnShowContextMenu( control, x, y);
        }
        public override int GetWindowHandle(ref ObjectUri o)
        {
            ulong objectId = o.Id;
            object obj = mVirtualBroker.GetObjectFromId(objectId);
            System.Windows.Forms.Control ctrl = (System.Windows.Forms.Control)obj;
            int hwnd = ctrl.Handle.ToInt32();
            return hwnd;
        }
        public override string GetPropertyValues(ref ObjectUri o)
        {
            System.Windows.Forms.Control control = Broker.GetObject(o) as Control;
            if (control != null)
            {
                var dict = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(control.AccessibilityObject.Name))
                {
                    dict.Add("AccessibilityName", control.AccessibilityObject.Name );
                }
                if (dict.Count > 0)
                {
                    return JsonConvert.SerializeObject(dict, Formatting.Indented);
                }
            }
            return string.Empty;
        }
        #endregion

        #region Virtuals
        protected virtual void OnShowContextMenu(System.Windows.Forms.Control control, int x, int y) {
            OnPerformMouseClick( control, MouseButtons.Right, 1, x, y);
        }
        protected virtual void OnPerformClick(ref ObjectUri o) {
            Control control = Broker.GetObjectFromId( o.Id ) as Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformClick( control );
        }
        protected virtual void OnPerformClick(Control control) {
            if ( control == null )
                throw new ArgumentNullException( "control" );
            MethodInfo mi = control.GetType().GetMethod( "OnClick", BindingFlags.Instance | BindingFlags.NonPublic );
            if ( mi == null )
                throw new ApplicationException( "Control does not support OnClick method" );
            mi.Invoke( control, new object[] {EventArgs.Empty} );
        }

        protected virtual void OnPerformDoubleClick(ref ObjectUri o) {
            System.Windows.Forms.Control control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.Control;
            if ( control == null )
                throw new ArgumentNullException( "o" );
            OnPerformDoubleClick( control );
        }
        protected virtual void OnPerformDoubleClick(System.Windows.Forms.Control control) {
            if ( control == null )
                throw new ArgumentNullException( "control" );
            MethodInfo mi = control.GetType().GetMethod( "OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic );
            if ( mi == null )
                throw new ApplicationException( "Control does not support OnDoubleClick method" );
            mi.Invoke( control, new object[] {EventArgs.Empty} );
        }
        
        protected virtual void OnPerformMouseClick(System.Windows.Forms.Control control, MouseButtons mouseButtons, int numberOfClicks) {
            var p = GetCenterPoint( control );
            OnPerformMouseClick( control, mouseButtons, numberOfClicks, p.X, p.Y );
        }
        protected virtual void OnPerformMouseClick(System.Windows.Forms.Control control, MouseButtons mouseButtons, int numberOfClicks, int x, int y) {
            if ( control == null )
                throw new ArgumentNullException( "control" );

            int button;
            switch ( mouseButtons ) {
                case MouseButtons.Left:    button = MK_LBUTTON; break;
                case MouseButtons.Right:   button = MK_RBUTTON; break;
                case MouseButtons.Middle:  button = MK_MBUTTON; break;
                default:
                {
                    string s = "Unsupported MouseButton: " + mouseButtons;
                    ScoutInterop.Trace( TraceSource.All, TraceLevel.Error, s );
                    throw new ApplicationException( s );
                }
            }
            try {
                BrokersInterop.PerformClick( control.Handle, x, y, button, numberOfClicks, IntPtr.Zero, 0 );
            }
            catch ( InvalidOperationException ex ) {
                ScoutInterop.Trace( TraceSource.All, TraceLevel.Error, "WindowsForms OnPerformMouseClick failed: {0}", ex.Message );
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        protected virtual void OnPerformSynchronousMouseClick(System.Windows.Forms.Control control, MouseButtons mouseButtons, int numberOfClicks, string semaphore) {
            var p = GetCenterPoint( control );
            OnPerformSynchronousMouseClick( control, mouseButtons, numberOfClicks, p.X, p.Y, semaphore );
        }
        protected virtual void OnPerformSynchronousMouseClick(System.Windows.Forms.Control control, MouseButtons mouseButtons, int numberOfClicks, int x, int y, string semaphore) {
            EventWaitHandle handle;
            try {
                handle = GetEventWaitHandle( semaphore );
            }
            catch ( Exception ex ) {
                throw new ApplicationException( "Unable to create event for synchronous double click.", ex );
            }

            OnPerformMouseClick( control, mouseButtons, numberOfClicks, x, y );

            handle.Set();
        }

        protected virtual void OnPerformSynchronousDoubleClick(System.Windows.Forms.Control control, string semaphore) {
            EventWaitHandle handle;
            try {
                handle = GetEventWaitHandle( semaphore );
            }
            catch ( Exception ex ) {
                throw new ApplicationException( "Unable to create event for synchronous double click.", ex );
            }
            
            OnPerformDoubleClick( control );
            
            handle.Set();
        }
        
        protected void InvokeOnClick(System.Windows.Forms.Control control) {
            if ( control == null )
                throw new ArgumentNullException( "control" );
            MethodInfo mi = control.GetType().GetMethod( "OnClick", BindingFlags.Instance | BindingFlags.NonPublic );
            if ( mi == null )
                throw new ApplicationException( "Control does not support OnClick method" );
            mi.Invoke( control, new object[] {EventArgs.Empty} );
        }
        protected void InvokeOnDoubleClick(System.Windows.Forms.Control control) {
            if ( control == null )
                throw new ArgumentNullException( "control" );
            MethodInfo mi = control.GetType().GetMethod( "OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic );
            if ( mi == null )
                throw new ApplicationException( "Control does not support OnDoubleClick method" );
            mi.Invoke( control, new object[] {EventArgs.Empty} );
        }
        #endregion

        #region	Helpers
        protected Point GetCenterPoint(System.Windows.Forms.Control control) {
            return new Point( control.Width / 2, control.Height / 2 );
        }
        protected Point GetCenterPoint(Rectangle rect) {
            return new Point( rect.Width / 2, rect.Height / 2 );
        }
        protected static EventWaitHandle GetEventWaitHandle( string eventName ) {
            return EventWaitHandle.OpenExisting( eventName );
        }
        protected static Form GetTopParentForm(System.Windows.Forms.Control control) {
            System.Windows.Forms.Control c = control;
            while ( c.Parent != null )
                c = c.Parent;
            return (Form)c;
        }
        protected static void Invert( IntPtr hwnd, Rectangle rect )
        {
            RECT r = new RECT();
            IntPtr hdc = IntPtr.Zero;            
            try {
                hdc = User.GetWindowDC( hwnd );
                
                r.Left   = rect.Left;
                r.Top    = rect.Top;
                r.Right  = rect.Right;
                r.Bottom = rect.Top + 3;
                User.InvertRect(hdc, ref r );
                
                r.Left   = rect.Left;
                r.Top    = rect.Top  + 3;
                r.Right  = rect.Left + 3;
                r.Bottom = rect.Bottom - 3;
                User.InvertRect(hdc, ref r );
                
                r.Left   = rect.Right - 3;
                r.Top    = rect.Top  + 3;
                r.Right  = rect.Right;
                r.Bottom = rect.Bottom - 3;
                User.InvertRect(hdc, ref r );
                
                r.Left   = rect.Left;
                r.Top    = rect.Bottom - 3;
                r.Right  = rect.Right;
                r.Bottom = rect.Bottom;
                User.InvertRect(hdc, ref r );
            }
            finally {
                User.ReleaseDC( hwnd, hdc );
            }
        }
        #endregion

        #region WindowEventsMessages

        private void WindowEventMessageProcEx( ref MessageNotification notification, ref bool cancel, ref IntPtr result ) {
            // default action returns zero
            System.Windows.Forms.Control control = Control.FromHandle( notification.WindowHandle );
            switch ( (WindowMessages)notification.Message ) {
                case WindowMessages.WM_COPY:
                case WindowMessages.WM_CUT:
                case WindowMessages.WM_PASTE:
                    ThrowEvent(Broker.GetObjectId(control), mMessageEvents[notification.Message], control.Text);
                    break;
                case WindowMessages.WM_LBUTTONUP:
                case WindowMessages.WM_LBUTTONDBLCLK:
                case WindowMessages.WM_RBUTTONUP:
                case WindowMessages.WM_RBUTTONDBLCLK:
                case WindowMessages.WM_MBUTTONUP:
                case WindowMessages.WM_MBUTTONDBLCLK:
                    try
                    {
                        int MK = (int) new IntPtr(notification.LParam).ToInt64();

                        int clickX = Conversion.LoWord(MK);
                        int clickY = Conversion.HiWord(MK);
                        Point clickPoint = new Point(clickX, clickY);

                        Rectangle rectClient = GetClientRectangle(notification.WindowHandle);

                        if (rectClient.Contains(clickPoint))
                        {
                            cancel = ThrowEvent(Broker.GetObjectId(control), mMessageEvents[notification.Message]);
                        }
                    }
                    catch (Exception ex)
                    {
                        ScoutInterop.TraceException(TraceSource.All, ex);
                    }

                    break;
                case WindowMessages.WM_RBUTTONDOWN:
                    break;
                case WindowMessages.WM_MBUTTONDOWN:
                    break;
            }


            WindowEventMessage( ref notification, ref cancel, ref result );
            result = IntPtr.Zero;
        }

        public static Rectangle GetClientRectangle( IntPtr hwnd )
        {
            RECT rect = new RECT();
            User.GetClientRect( hwnd, ref rect );
            return new Rectangle( rect.Left, rect.Top, rect.Right - rect.Left, rect.Bottom - rect.Top );
        }

        protected virtual void WindowEventMessage( ref MessageNotification notification, ref bool cancel, ref IntPtr result ) {}
        #endregion

        #region IEventHandler
        public override void SubscribeToEvents( object o ) {
            Control c = (o as System.Windows.Forms.Control);
    		if (c == null)
    			return;
	        
    		c.TextChanged += OnTextChanged;
    		c.EnabledChanged += OnEnabledChanged;
    		c.VisibleChanged += OnVisibleChanged;
    		c.Click += OnClick;
    		c.DoubleClick += OnDoubleClick;
    		c.MouseDoubleClick += OnMouseDoubleClick;
    		c.MouseDown += OnMouseDown;
    		c.MouseUp += OnMouseUp;
    		c.GotFocus += OnGotFocus;
    		c.LostFocus += OnLostFocus;
    		c.KeyPress += OnKeyPress;
    		c.KeyDown += OnKeyDown;
    		c.KeyUp += OnKeyUp;
    		c.HandleDestroyed += OnHandleDestroyed;
    		
            if (c.IsHandleCreated) {
    			foreach (KeyValuePair<uint,string> entry in this.mMessageEvents) {
                    HandlerRegistration.RegisterHandlers( Broker.RegisterHandler, c.Handle, entry.Key, mMessageWindowProc, NotifyTimingFlags.Notify, null, NotifyTimingFlags.AfterDefaultProcessing, null, NotifyTimingFlags.AfterDefaultProcessing );
    			}
            } else {
                ScoutInterop.Trace(TraceSource.All, TraceLevel.Warning, string.Format("BaseControlTranslator.SubscribeToEvents: Don't register for windows messages for control: {0}", c.GetType().ToString()));
            }
        }
        public override void UnSubscribeToEvents( object o ) {
            Control c = (o as Control);
            if (c != null) {
	       		c.TextChanged -= OnTextChanged;
	       		c.EnabledChanged -= OnEnabledChanged;
	       		c.VisibleChanged -= OnVisibleChanged;
	       		c.Click -= OnClick;
	       		c.DoubleClick -= OnDoubleClick;
                c.MouseDoubleClick -= OnMouseDoubleClick;
                c.MouseDown -= OnMouseDown;
                c.MouseUp -= OnMouseUp;
				c.GotFocus -= OnGotFocus;
				c.LostFocus -= OnLostFocus;
				c.KeyPress -= OnKeyPress;
				c.KeyDown -= OnKeyDown;
				c.KeyUp -= OnKeyUp;
				c.HandleDestroyed -= OnHandleDestroyed;
            }
            RemoveAllSinks( o );
        }
        public virtual void OnTextChanged(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null)
                    ThrowEvent( Broker.GetIdFromObject( c ), "TextChanged" );
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnEnabledChanged(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null)
                    ThrowEvent( Broker.GetIdFromObject( c ), "EnabledChanged" );
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnVisibleChanged(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "VisibleChanged" );
                    if ( c.Visible ) {
                        ThrowEvent( Broker.GetIdFromObject( c ), "Shown" );
                    }
                    else {
                        ThrowEvent( Broker.GetIdFromObject( c ), "Hidden" );
                    }
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnClick(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "Click" );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnDoubleClick(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "DoubleClick" );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null && e.Button == MouseButtons.Right) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "RightDoubleClick" );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnMouseDown(object sender, MouseEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    MouseButton mb = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent( Broker.GetIdFromObject( c ), "MouseDown", mb, e.Clicks, e.X, e.Y );
    			}
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnMouseUp(object sender, MouseEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    MouseButton mb = WinFormsUtils.GetMouseButton(e.Button);
                    ThrowMouseEvent( Broker.GetIdFromObject( c ), "MouseUp", mb, e.Clicks, e.X, e.Y );
                    if ( e.Button == MouseButtons.Right ) {
                        ThrowEvent( Broker.GetIdFromObject( c ), "RightClick" );
                    }
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnGotFocus(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "GotFocus" );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnLostFocus(object sender, EventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "LostFocus" );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnKeyPress(object sender, KeyPressEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowEvent( Broker.GetIdFromObject( c ), "KeyPress", (int)e.KeyChar );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnKeyDown(object sender, KeyEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowKeyEvent( Broker.GetIdFromObject( c ), "KeyDown", e.KeyValue, e.Shift, e.Control, e.Alt );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnKeyUp(object sender, KeyEventArgs e)
        {
            try {
                Control c = sender as Control;
                if (c != null) {
                    ThrowKeyEvent( Broker.GetIdFromObject( c ), "KeyUp", e.KeyValue, e.Shift, e.Control, e.Alt );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        public virtual void OnHandleDestroyed(object sender, EventArgs e)
        {
            try {
    			Control c = sender as Control;
                if (c != null) {
                    Broker.DereferenceControlObjects( c );
                    Broker.RemoveObject( c );
                }
            }
            catch (Exception ex) {
                ScoutInterop.TraceException( TraceSource.All, ex );
            }
        }
        #endregion
    }
}
