using System;
using System.Drawing;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Window functions of the Windows API the step highlighter places its boxes with.
/// </summary>
public interface IWinApiHelper
{
    /// <summary>
    /// Gets the screen bounds of a window; false when the window gives none.
    /// </summary>
    bool GetWindowRect(IntPtr hWnd, out Rectangle rectangle);

    /// <summary>
    /// Changes the size, position and Z order of a window; false when it fails.
    /// </summary>
    bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    /// <summary>
    /// Gets the window the user works in now.
    /// </summary>
    IntPtr GetForegroundWindow();

    /// <summary>
    /// Gets the root window of a window (the window itself when it has no parent).
    /// </summary>
    IntPtr GetRootWindow(IntPtr hWnd);

    /// <summary>
    /// Whether the handle names an existing window.
    /// </summary>
    bool IsValidWindow(IntPtr hWnd);

    /// <summary>
    /// Whether the window is visible.
    /// </summary>
    bool IsWindowVisible(IntPtr hWnd);
}
