/*
 * Exposes one window message with wParam and lParam each as IpcPointer, IntPtr and object, and
 * with Cancel and LResult writable by handlers.
 */
using Torrovio.Interop;
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowsMessage
    {
        IntPtr Hwnd { get;}
        Keys ModifierKeys { get;  }
        int Msg {get;}
        IpcPointer WParamIpcPtr {get;}
        IntPtr WParamPtr {get; }
        object WParam { get;}
        IpcPointer LParamIpcPtr {get;}
        IntPtr LParamPtr{get;}
        object LParam { get;}
        bool Cancel {get; set;}
        bool IsInput { get; }
        IntPtr LResult {get; set;}
        DateTime Received {get;}
    }
}
