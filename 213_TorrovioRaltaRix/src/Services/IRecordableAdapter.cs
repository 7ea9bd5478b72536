using System;

namespace Torrovio.RaltaRix.Services;

/// <summary>
///  An adapter that is recordable has the ability to launch, wait for and APPLY to the foreground the RP window it is recording in.
/// </summary>
public interface IRecordableAdapter
{
    /// <summary>
    /// Decides whether the UWA-specific steps apply, such as using the outermost RP frame as top
    /// window and waiting for or navigating to a UWA page.
    /// </summary>
    bool IsUWA { get; }

    /// <summary>
    /// In UWA this will be the outermost RP frame.
    /// </summary>
    IntPtr TopWindowHandle { get; set; }

    /// <summary>
    /// Exposed read-only, so callers can read this timeout but never change it through this
    /// interface.
    /// </summary>
    int PlaceholderTimeout { get; }

    /// <summary>
    /// Scans through top level windows looking for the one that contains a window of the specific class type. This is useful for polling when a window may not be available yet.
    /// </summary>
    IntPtr FindTopWindowHandle();

    /// <summary>
    /// Wait until the TopWindowHandle is valid, and optionally, if a page marker is defined, wait until a specific UWA page appears.
    /// </summary>
    bool WaitForTopWindow();

    /// <summary>
    /// Launch the System if it is not already running, and optionally, if a start page is defined, navigate to the specified UWA page. Returns if the System is ready to record actions.
    /// </summary>
    bool AssureIsRunning();
}
