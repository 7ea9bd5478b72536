/*
 * Window-handle helpers over nint handles: finding the window at a point, its owning ancestor,
 * executable, command line and process id, and its text, class name and screen rectangle.
 */
using System.Drawing;

namespace Torrovio.Applications.Design.Services;

public interface IWindowHelperService
{
    nint WindowFromPoint(Point point);
    nint GetOwningAncestor(nint hWnd);
    bool GetExeAndCmdLine(nint hWnd, out string exePath, out string commandLine, out int processId);
    string GetWindowText(nint hWnd, int maxCount);
    string GetWindowClassName(nint hWnd);
    Rectangle GetScreenRectangle(nint hWnd);
}
