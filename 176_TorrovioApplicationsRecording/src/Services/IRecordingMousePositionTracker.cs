using System;
using RaltaRix.Adapters;
using Torrovio.Recording.Shared;

namespace Torrovio.Applications.Recording.Services
{
    /// <summary>
    /// A component that is in charge of periodically watching the mouse cursor within the target window.
    /// It can be started (and will stop automatically when the target window is lost).  If the window is
    /// no longer in position to be available for targeting it will "Finish" and automatically shut itself
    /// down.  If the window is found at a new location, it will inform the hooking service, so that a new
    /// target can be located.
    /// </summary>
    public interface IRecordingMousePositionTracker
    {
        /// <summary>
        /// Event indicating that the mouse has moved into the window (and is thus target-able).
        /// </summary>
        event EventHandler<ApplicationTargetReadyEventArgs> TargetReady;

        /// <summary>
        /// Start the tracking mechanism.
        /// </summary>
        /// <param name="adapter">The target adapter the target lives in.</param>
        /// <param name="application">The parent application of the adapter.</param>
        void Start(global::RaltaRix.Adapters.IAdapter adapter, Services.IRecordableAdapterApplication application);

        /// <summary>
        /// Stop the tracking mechanism.
        /// </summary>
        void Stop();
    }
}
