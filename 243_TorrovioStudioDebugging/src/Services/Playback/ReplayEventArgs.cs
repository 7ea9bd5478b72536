/*
 * Event data pairing a playback log with a flag for replaying the last session; the constructor
 * throws on a null log, so handlers can rely on PlaybackLog.
 */
using System;

using Torrovio.Studio.Debugging.Models.Playback;
using Torrovio.Studio.Debugging.Services.Playback;

namespace Torrovio.Studio.Debugging.Services.Playback
{
    public class ReplayEventArgs : EventArgs
    {
        public PlaybackLogModel PlaybackLog { get; }

        public bool PlaybackLastSession { get; }

        public ReplayEventArgs(PlaybackLogModel playbackLog, bool playbackLastSession)
        {
            PlaybackLog = playbackLog ?? throw new ArgumentNullException(nameof(playbackLog));
            PlaybackLastSession = playbackLastSession;
        }
    }
}
