using Torrovio.Runtime.Core.Playback;

namespace Torrovio.Studio.Debugging.Models.Playback
{
    /// <summary>
    /// A playback step that logged an exception.
    /// </summary>
    public class PlaybackExceptionStepModel : PlaybackStepModel
    {
        public PlaybackExceptionStepModel()
        {
            StepType = PlaybackStepType.Exception;
        }

        public PlaybackExceptionStepModel(PlaybackExceptionStep step) : base(step)
        {
            StackTrace = step.Exception?.ToString();
        }

        /// <summary>
        /// Gets or sets the stack trace of the exception.
        /// </summary>
        public string StackTrace { get; set; }
    }
}
