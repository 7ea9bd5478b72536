using System;
using Torrovio.Studio.Debugging.Services.Playback;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Events of the playback replay.
    /// </summary>
    public interface IReplayEvents
    {
        /// <summary>
        /// Raised when a replay is completed and can be played back.
        /// </summary>
        event EventHandler<ReplayEventArgs> NewReplayAvailable;
    }
}
