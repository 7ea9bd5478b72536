/*
 * Declares two events that tell listeners playback has started or has stopped.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    public interface IPlaybackStatusService
    {
        /// <summary>
        /// Event fired when playback starts
        /// </summary>
        event EventHandler PlaybackStarted;
        /// <summary>
        /// Event fired when playback stops
        /// </summary>
        event EventHandler PlaybackStopped;
    }
}
