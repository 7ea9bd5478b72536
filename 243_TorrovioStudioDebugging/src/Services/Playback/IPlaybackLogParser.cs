using System.Collections.Generic;
using Torrovio.Core.Models;
using Torrovio.Studio.Debugging.Models.Playback;

namespace Torrovio.Studio.Debugging.Services.Playback
{
    /// <summary>
    /// Reads a playback log file into its execution sessions and steps.
    /// </summary>
    public interface IPlaybackLogParser
    {
        PlaybackLogModel Parse(string fileName, out IEnumerable<LogLineModel> logLines, out string header);
    }
}
