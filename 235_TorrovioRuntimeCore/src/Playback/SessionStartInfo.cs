/*
 * Session start record; PlaybackLogger fills StartTime with local time.
 */
using System;

namespace Torrovio.Runtime.Core.Playback
{
    public class SessionStartInfo : BaseSessionInfo
    {
        /// <summary>
        /// Start time of session.
        /// </summary>
        public DateTime StartTime { get; set; }
    }
}
