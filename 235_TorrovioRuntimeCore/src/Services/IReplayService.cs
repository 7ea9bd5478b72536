using Torrovio.Runtime.Core.Playback;

namespace Torrovio.Runtime.Core.Services
{
    /// <summary>
    /// Abstracts saving of step and run information, needed for playback
    /// </summary>
    public interface IReplayService
    {
        /// <summary>
        /// Starts or restarts current session.
        /// </summary>
        /// <param name="sessionStartInfo">Session start value to add.</param>
        void StartSession(SessionStartInfo sessionStartInfo);

        /// <summary>
        /// Closes current session.
        /// </summary>
        /// <param name="sessionStopInfo">Session stop value to add.</param>
        void StopSession(SessionStopInfo sessionStopInfo);

        /// <summary>
        /// Adds new playback step to current automation run.
        /// </summary>
        /// <param name="step">Step to add <see cref="PlaybackStep"/>.</param>
        void AddStep(PlaybackStep step);
    }
}
