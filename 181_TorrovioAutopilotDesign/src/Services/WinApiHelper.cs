using System;
using System.Drawing;
using System.Runtime.InteropServices;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// <see cref="IWinApiHelper"/> over user32.dll.
/// </summary>
[RaltaRix.Service(typeof(IWinApiHelper), RaltaRix.ServiceType.Singleton, RaltaRix.SupportedContainers.All)]
public class WinApiHelper : IWinApiHelper
{
    private const uint GA_ROOT = 2;

    [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
    private static extern bool SetWindowPosNative(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags);

    [DllImport("user32.dll")]
    private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);

    public bool GetWindowRect(IntPtr hWnd, out Rectangle rectangle)
    {
        var rect = new RECT();
        if (hWnd == IntPtr.Zero || !User.GetWindowRect(hWnd, ref rect))
        {
            rectangle = Rectangle.Empty;
            return false;
        }
        rectangle = Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
        return true;
    }

    public bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags) =>
        SetWindowPosNative(hWnd, hWndInsertAfter, x, y, cx, cy, flags);

    public IntPtr GetForegroundWindow() => User.GetForegroundWindow();

    public IntPtr GetRootWindow(IntPtr hWnd) => hWnd == IntPtr.Zero ? IntPtr.Zero : GetAncestor(hWnd, GA_ROOT);

    public bool IsValidWindow(IntPtr hWnd) => hWnd != IntPtr.Zero && User.IsWindow(hWnd);

    public bool IsWindowVisible(IntPtr hWnd) => User.IsWindowVisible(hWnd);
}
