/*
 * Declares queries that relate screen windows, found by foreground state or by a point, to their
 * owning process ids.
 */
using System;
using System.Drawing;

namespace Torrovio.Applications.Recording.Services
{
    public interface IWindowProcessIdService
    {
        int GetForegroundWindowProcessId();
        int GetWindowAtPointProcessId(Point point);
        IntPtr GetWindowAtPoint(Point point);
        bool IsProcessInForeground(int processId, bool allowStudio);
    }
}
