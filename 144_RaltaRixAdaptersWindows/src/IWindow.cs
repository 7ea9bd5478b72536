/*
 * Defines the contract for an adapted native window: style and identity data, its place in a
 * parent and child window tree, the owning process, and message traffic in both directions.
 * Incoming messages, context menu changes and key input arrive through the On methods. SendMessage
 * and PostMessage push messages out, and the events let other code observe the window.
 */
using RaltaRix.Adapters.Targets;
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Windows
{
    public enum WindowCharacterSet
    {
        ANSI,
        Unicode
    }
    public enum WindowType
    {
        Child,
        Form,
        Dialog,
        MdiChild,
        Desktop,
        Invisible
    }
    public delegate void WindowEventHandler(Object sender, WindowEventArgs args);
    public delegate void WindowsContextMenuEventHandler(Object sender, WindowsContextMenuEventArgs args);
    public delegate void WindowsMessageEventHandler(Object sender, WindowsMessageEventArgs args);
    public delegate void WindowsModuleEventHandler(Object sender, WindowsModuleEventArgs args);
    public delegate void WindowsProcessEventHandler(Object sender, WindowsProcessEventArgs args);
    
    public interface IWindow : ITargetProvider, IControlTarget, IComparable
    {
       
        /// <summary>
        /// CreationCharacterSet can be assigned while CharacterSet is read-only, so the set chosen
        /// for creation is kept apart from the one the window reports.
        /// </summary>
        WindowCharacterSet CreationCharacterSet {get;set;}
        WindowCharacterSet CharacterSet {get;}     
        int ControlId {get;}
        int CreateSequence {get;set;}
        int ExtendedStyle {get;}
        IntPtr Handle {get;}
        bool IsDestroying {get;}
        bool IsForeground {get;}
        /// <summary>
        /// Parent can be reassigned as an IWindow object, whereas ParentHandle only reports a raw
        /// handle.
        /// </summary>
        IWindow Parent {get;set;}
        IntPtr ParentHandle {get;}        
        IWindowsProcess Process {get;}
        string RealWindowClassName {get;}        
        int Style {get;}
        string WindowClassName {get;}
        WindowType WindowType {get;}
        WindowList Windows {get;}
        Object WindowTag {get;set;}
        bool IsCreatedByChild
        {
            get;
            set;
        }
        void Initialize(IntPtr hwnd);
        IWindow GetTopParentForm();
        /// <summary>
        /// These take the same WindowsMessageEventArgs type that the WindowsMessageReceived and
        /// WindowsMessageProcessed events carry.
        /// </summary>
        void OnWindowsMessageReceived(WindowsMessageEventArgs args);
        void OnWindowsMessageProcessed(WindowsMessageEventArgs args);
        /// <summary>
        /// The Message is passed by ref, so a handler can change fields such as Result and the
        /// caller sees the change.
        /// </summary>
        void OnCustomMessageReceived(ref Message m);
        void OnCustomIpcMessageReceived(uint applicationId, uint messageId, Object messageData, bool messageUnmarshalled);
        void OnContextMenuOpened(WindowsContextMenuEventArgs args);
        void OnContextMenuClosed(WindowsContextMenuEventArgs args);

        void OnKeyDown(KeyEventArgs args);
        void OnKeyUp(KeyEventArgs args);
        void OnKeyPress(KeyPressEventArgs args);

        /// <summary>
        /// Each call has an IntPtr overload and an int overload, and only the IntPtr form can carry
        /// pointer-sized values without truncation in a 64-bit process.
        /// </summary>
        IntPtr PostMessage(int uMsg, IntPtr wParam, IntPtr lParam);
        int PostMessage(int uMsg, int wParam, int lParam);
        IntPtr SendMessage(int uMsg, IntPtr wParam, IntPtr lParam);
        int SendMessage(int uMsg, int wParam, int lParam);
        
        void SetForegroundWindow();
        void ShowTooltip(string text, string title, ToolTipIcon icon, Color textColor, Color backgroundColor, ToolTipAnchorPosition anchorPosition, int maxWidth, Rectangle rectangle);
        void NotifyDestroy();
        void NotifyReparent();
        void SignalInitialized();
        event WindowsMessageEventHandler WindowsMessageReceived;
        event WindowsMessageEventHandler WindowsMessageProcessed;
        event CustomMessageEventHandler CustomMessageReceived;
        event WindowsContextMenuEventHandler WindowsContextMenuOpened;
        event WindowsContextMenuEventHandler WindowsContextMenuClosed;
        event WindowEventHandler ForegroundWindowSet;
        event EventHandler SizeChanged;
        event EventHandler StyleChanged;
        event EventHandler Activated;
    }
}
