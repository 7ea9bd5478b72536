using System.Collections.Generic;

namespace Torrovio.Studio.Debugging.Models.Playback
{
    /// <summary>
    /// A playback log, parsed from a log file or collected by the replay service: its execution sessions.
    /// </summary>
    public class PlaybackLogModel
    {
        /// <summary>
        /// Gets the execution sessions of the log.
        /// </summary>
        public List<ExecutionSessionModel> Sessions { get; } = new List<ExecutionSessionModel>();
    }
}
