using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Torrovio.Core.Services;

/// <summary>
/// Provides methods to retrieve window handles and IWin32Window instances from WPF windows.
/// </summary>
public interface IWindowHelperService
{
    /// <summary>
    /// Gets an IWin32Window implementation for the specified WPF window.
    /// </summary>
    System.Windows.Forms.IWin32Window GetWin32Window(Window window);

    /// <summary>
    /// Gets the Win32 window handle for the specified WPF window.
    /// </summary>
    IntPtr GetWindowHandle(Window window);
}
