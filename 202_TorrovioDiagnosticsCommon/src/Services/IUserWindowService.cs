using System.Diagnostics;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Service contract for enumerating, inspecting and relating windows.
/// </summary>
public interface IUserWindowService
{
    /// <summary>
    /// Determines whether a window is unresponsive.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <returns>True if unresponsive; otherwise false.</returns>
    bool IsWindowUnresponsive(nint hWnd);

    /// <summary>
    /// Checks and records special windows associated with a parent window.
    /// Enumerates top-level windows and logs status information to the console.
    /// </summary>
    /// <param name="hWndParent">Parent window handle to check.</param>
    void CheckSpecialWindows(nint hWndParent);

    /// <summary>
    /// Gets the top-level user window handle for a given window.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <returns>Top-level window handle or zero.</returns>
    nint GetUserWindowTop(nint hWnd);

    /// <summary>
    /// Gets a related window (e.g., owner, child, sibling) for a window.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <param name="windowRelation">Relationship to query.</param>
    /// <returns>Related window handle or zero.</returns>
    nint GetUserWindow(nint hWnd, UserWindowService.WindowRelation windowRelation);

    /// <summary>
    /// Determines whether the specified window is hung.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <returns>True if the window is hung; otherwise false.</returns>
    bool IsWindowHung(nint hWnd);

    /// <summary>
    /// Gets the thread identifier that created the specified window.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <param name="pid">Receives the owning process identifier.</param>
    /// <returns>The thread identifier or 0 on failure.</returns>
    uint GetUserWindowThreadProcessId(nint hWnd, out int pid);

    /// <summary>
    /// Gets the process associated with a window handle.
    /// </summary>
    /// <param name="hWnd">Window handle.</param>
    /// <param name="threadId">Receives the associated thread identifier.</param>
    /// <returns>Process object or null.</returns>
    Process? GetProcessByHwnd(nint hWnd, out uint threadId);
}
