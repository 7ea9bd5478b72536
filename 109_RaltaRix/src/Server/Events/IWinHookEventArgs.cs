/*
 * Read-only data about one window-hook event: time, window handle, owning process and session,
 * executable path and window text, plus an IsWeb flag alongside URL and URL title fields.
 */
using System;

namespace RaltaRix.Server.Events
{
    public interface IWinHookEventArgs
    {
        DateTime TimeStamp { get; }
        IntPtr Hwnd { get; }
        int ProcessId { get; }
        int SessionId { get; }
        string ExecutablePath { get; }
        string WindowText { get; }
        bool IsWeb { get; }
        string Url { get; }
        string UrlTitle { get; }
    }
}
