/*
 * Session stop record; PlaybackLogger fills StopTime with local time.
 */
using System;

namespace Torrovio.Runtime.Core.Playback
{
    public class SessionStopInfo : BaseSessionInfo
    {
        /// <summary>
        /// Stop time of session.
        /// </summary>
        public DateTime StopTime { get; set; }
    }
}
