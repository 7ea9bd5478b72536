using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services;

/// <summary>
/// The native handle of a WPF window (zero until the window's handle is made) and a Windows Forms owner over it, as
/// the WPF UI service makes its dialog owner: a native window assigned that handle.
/// </summary>
[Service(typeof(IWindowHelperService), ServiceType.Singleton, SupportedContainers.All)]
public class WindowHelperService : IWindowHelperService
{
    public System.Windows.Forms.IWin32Window GetWin32Window(Window window)
    {
        var nativeWindow = new NativeWindow();
        nativeWindow.AssignHandle(GetWindowHandle(window));
        return nativeWindow;
    }

    public IntPtr GetWindowHandle(Window window)
    {
        if (window == null)
        {
            throw new ArgumentNullException(nameof(window));
        }

        return new WindowInteropHelper(window).Handle;
    }
}
