/*
 * Exposes the static WindowHelper window queries through an injectable service. Each method passes
 * its arguments unchanged to the helper method of the same name and returns its result, with no
 * state or checks of its own.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using RaltaRix.Adapters.Windows;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IWindowHelperService), ServiceType.Design, SupportedContainers.Designer | SupportedContainers.Studio)]
[ExcludeFromCodeCoverage]
public class WindowHelperService : IWindowHelperService
{
    public IntPtr WindowFromPoint(Point point)
    {
        return WindowHelper.WindowFromPoint(point);
    }

    public IntPtr GetOwningAncestor(IntPtr hWnd)
    {
        return WindowHelper.GetOwningAncestor(hWnd);
    }

    /// <summary>
    /// The out values and the success flag all come straight from the helper; this method neither
    /// checks nor changes them.
    /// </summary>
    public bool GetExeAndCmdLine(IntPtr hWnd, out string exePath, out string commandLine, out int processId)
    {
        return WindowHelper.GetExeAndCmdLine(hWnd, out exePath, out commandLine, out processId);
    }

    /// <summary>
    /// maxCount is handed to the helper unchanged as the limit on the text read.
    /// </summary>
    public string GetWindowText(IntPtr hWnd, int maxCount)
    {
        return WindowHelper.GetWindowText(hWnd, maxCount);
    }

    public string GetWindowClassName(IntPtr hWnd)
    {
        return WindowHelper.GetWindowClassName(hWnd);
    }

    public Rectangle GetScreenRectangle(IntPtr hWnd)
    {
        return WindowHelper.GetScreenRectangle(hWnd);
    }
}
