using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Torrovio.RaltaRix;
using Torrovio.RpaService.Common;

namespace Torrovio.Core.Services;

/// <summary>
/// Logs off the Windows session this process runs in (the robot's user), through the terminal-services call the RPA
/// service logs sessions off with; the call returns without waiting for the log-off to finish.
/// </summary>
[Service(typeof(IWindowsLogoffService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.Studio)]
public class WindowsLogoffService : IWindowsLogoffService
{
    public void LogoffWindows()
    {
        int sessionId;
        using (var process = Process.GetCurrentProcess())
        {
            sessionId = process.SessionId;
        }

        if (!InteropHelper.Wtsapi32.WTSLogoffSession(InteropHelper.Wtsapi32.WTS_CURRENT_SERVER_HANDLE, sessionId, false))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
