using RaltaRix.Automation.Design.Debugging;
using Torrovio.Studio.Debugging.Models.Playback;

namespace Torrovio.Studio.Debugging.Services.Playback
{
    /// <summary>
    /// A debugger that plays back a recorded execution session from a playback log.
    /// </summary>
    public interface IPlaybackDebugger : IAutomationDebuggerService
    {
        string CurrentSessionId { get; }

        PlaybackStepModel PausedStep { get; }

        void SetSession(ExecutionSessionModel executionSession);

        void JumpToStep(PlaybackStepModel step);
    }
}
